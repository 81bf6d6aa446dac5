/*
 * Snapshots a module's id, priority and name into a value object and compiles the name into a
 * regular expression for matching. The generic self-referencing parameter lets the shared New
 * factory build and return the concrete derived type, as FullNameParserInfo does for parsers.
 */
using System;
using System.Text.RegularExpressions;

using FrozenLib;
using FrozenLib.Framework.ExtensionModule;

namespace O2Lib{

	public class FromNameModuleInfo<T> : ValueClass<T>
		where T : FromNameModuleInfo<T>, new()
	{
		public Guid Id;
		public double Priority;

		string name;
		public string Name{
			get{ return name; }
			set{
				name = value;
				// Setting Name rebuilds the regex at once, so a subclass's GetRegexOptions takes
				// effect on every assignment; a null name clears it.
				nameRegex = (value == null)
					? null
					: new Regex(value, GetRegexOptions() | RegexOptions.Compiled);
			}
		}
		
		
		[ValueField(false)]
		Regex nameRegex;

		protected static T New(IFromNameModule module){
			if(module == null) throw new ArgumentNullException("module");

			var r = new T();
			r.Priority = module.Priority;
			r.Id = module.Id;
			// The module's name is stored as its ToString text, so it is later read as a regex
			// pattern.
			r.Name = module.Name == null ? null : module.Name.ToString();
			return r;
		}
		
		public bool IsMatch(string name){
			// With no name pattern every input matches.
			if(nameRegex == null) return true;
			return nameRegex.IsMatch(name);
		}
		
		protected virtual RegexOptions GetRegexOptions(){
			return RegexOptions.None;
		}
	}

	public class FullNameParserInfo : FromNameModuleInfo<FullNameParserInfo>{
		public static FullNameParserInfo Create(IFullNameParser parser){
			return New(parser);
		}
	}
}
