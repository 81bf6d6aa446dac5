/*
 * Selects every node of each target's folder, ignoring the keyword, and yields one result array
 * per target, pairing each node with that target's parent. One shared instance is exposed through
 * GetInstance.
 */
using System.Collections.Generic;
using System.Linq;
using FrozenLib;
using FrozenLib.Collections;

namespace O2Lib.NodeSelectors{

	public class AllNodeSelector : INodeSelector{
		
		public IEnumerable<FinderResult[]> Search(IEnumerable<NodeSelectorTarget> targets, string keyword){
			foreach(var target in targets){
				yield return target.Folder.Nodes
					.Select(n => new FinderResult(target.Parent, n))
					.ToArray();
			}
		}

		/// <summary>
		/// The private constructor leaves GetInstance as the only way to get this selector.
		/// </summary>
		AllNodeSelector(){}
		static readonly INodeSelector instance = new AllNodeSelector();
		public static INodeSelector GetInstance(){ return instance; }
	}
}
