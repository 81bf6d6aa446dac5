// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;

namespace FrozenLib.Collections.Graph
{
	/// <summary>
	/// A directed edge from From to To.
	/// </summary>
	public struct Edge<T>
	{
		public readonly T From;
		public readonly T To;

		public Edge(T from, T to)
		{
			From = from;
			To = to;
		}
	}

	public static class Edge
	{
		public static Edge<T> Make<T>(T from, T to)
		{
			return new Edge<T>(from, to);
		}
	}

	public static class Graph
	{
		public static Graph<T> Create<T>(IEnumerable<T> vertices, IEnumerable<Edge<T>> edges)
		{
			return new Graph<T>(vertices, edges);
		}
	}

	/// <summary>
	/// A directed graph over the given vertices; edge ends that are not vertices are added.
	/// </summary>
	public class Graph<T>
	{
		private readonly List<T> vertices = new List<T>();
		private readonly Dictionary<T, List<T>> next = new Dictionary<T, List<T>>();

		public Graph(IEnumerable<T> vertices, IEnumerable<Edge<T>> edges)
		{
			if (vertices == null) throw new ArgumentNullException("vertices");
			if (edges == null) throw new ArgumentNullException("edges");
			foreach (var v in vertices)
			{
				AddVertex(v);
			}
			foreach (var e in edges)
			{
				AddVertex(e.From);
				AddVertex(e.To);
				next[e.From].Add(e.To);
			}
		}

		/// <summary>
		/// Groups the vertices by level: the first group holds the vertices no edge points to, and
		/// each later group the vertices whose incoming edges all come from earlier groups. So for
		/// every edge, From lies in an earlier group than To. Vertices on a cycle never qualify and
		/// come last as one group. Each group keeps the order in which vertices were given.
		/// </summary>
		public IEnumerable<T[]> OrderByEdge()
		{
			var incoming = new Dictionary<T, int>();
			foreach (var v in vertices)
			{
				incoming[v] = 0;
			}
			foreach (var v in vertices)
			{
				foreach (var to in next[v])
				{
					incoming[to]++;
				}
			}

			var rest = new List<T>(vertices);
			var groups = new List<T[]>();
			while (rest.Count != 0)
			{
				var group = rest.FindAll(v => incoming[v] == 0);
				if (group.Count == 0)
				{
					groups.Add(rest.ToArray());
					break;
				}
				foreach (var v in group)
				{
					incoming[v] = -1;
					foreach (var to in next[v])
					{
						incoming[to]--;
					}
				}
				rest.RemoveAll(v => incoming[v] == -1);
				groups.Add(group.ToArray());
			}
			return groups;
		}

		private void AddVertex(T v)
		{
			if (next.ContainsKey(v)) return;
			next.Add(v, new List<T>());
			vertices.Add(v);
		}
	}
}
