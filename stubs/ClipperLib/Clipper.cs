// A small replacement for the Clipper 6 library (Angus Johnson's ClipperLib, compiled into the program as
// source) handing on to Clipper2: IntPoint, Clipper, ClipperOffset and PolyTree/PolyNode with the calls the
// program makes. The enums ClipType, PolyType, PolyFillType, JoinType and EndType are the program's own
// (Scraping/ScrapingUtilities.cs), as are JoinRec, HorzJoinRec and Protects (ClipperLib/PelroZo.cs), so this folder is
// compiled into the app assembly, not into OutsideLibraries.
using System;
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
	public struct IntPoint
	{
		public long X;
		public long Y;

		public IntPoint(long X, long Y)
		{
			this.X = X;
			this.Y = Y;
		}
	}

	/// <summary>
	/// An edge of Clipper 6's own sweep; Clipper2 does that work here, so it has no members.
	/// </summary>
	internal class TEdge
	{
	}

	public class PolyNode
	{
		internal List<IntPoint> m_polygon = new List<IntPoint>();
		internal List<PolyNode> m_Childs = new List<PolyNode>();

		public int ChildCount => m_Childs.Count;

		public List<IntPoint> Contour => m_polygon;

		public List<PolyNode> Childs => m_Childs;

		internal void AddChildren(PolyPath64 path)
		{
			for (int i = 0; i < path.Count; i++)
			{
				PolyPath64 childPath = path.Child(i);
				var child = new PolyNode() { m_polygon = Clipper.ToIntPoints(childPath.Polygon) };
				child.AddChildren(childPath);
				m_Childs.Add(child);
			}
		}
	}

	/// <summary>
	/// The outer polygons are the Childs of the tree, their holes the Childs of those, and so on.
	/// Open paths from clipping a line are kept apart (OpenPathsFromPolyTree).
	/// </summary>
	public class PolyTree : PolyNode
	{
		internal List<List<IntPoint>> m_OpenPaths = new List<List<IntPoint>>();

		internal void Fill(PolyTree64 tree, Paths64 openPaths)
		{
			m_Childs.Clear();
			AddChildren(tree);
			m_OpenPaths = openPaths == null ? new List<List<IntPoint>>() : Clipper.ToIntPoints(openPaths);
		}
	}

	public class Clipper
	{
		readonly Clipper64 clipper = new Clipper64();

		/// <summary>
		/// initOptions (Clipper 6's ReverseSolution, StrictlySimple, PreserveCollinear flags) is
		/// always 0 here: none is set.
		/// </summary>
		public Clipper(int initOptions = 0)
		{
		}

		internal static Path64 ToPath64(List<IntPoint> points)
		{
			var path = new Path64(points.Count);
			foreach (IntPoint point in points)
				path.Add(new Point64(point.X, point.Y));
			return path;
		}

		internal static Paths64 ToPaths64(List<List<IntPoint>> polygons)
		{
			var paths = new Paths64(polygons.Count);
			foreach (List<IntPoint> polygon in polygons)
				paths.Add(ToPath64(polygon));
			return paths;
		}

		internal static List<IntPoint> ToIntPoints(Path64 path)
		{
			var points = new List<IntPoint>(path.Count);
			foreach (Point64 point in path)
				points.Add(new IntPoint(point.X, point.Y));
			return points;
		}

		internal static List<List<IntPoint>> ToIntPoints(Paths64 paths)
		{
			var polygons = new List<List<IntPoint>>(paths.Count);
			foreach (Path64 path in paths)
				polygons.Add(ToIntPoints(path));
			return polygons;
		}

		static Clipper2Lib.ClipType Convert(ClipType clipType)
		{
			switch (clipType)
			{
				case ClipType.ctIntersection: return Clipper2Lib.ClipType.Intersection;
				case ClipType.ctUnion: return Clipper2Lib.ClipType.Union;
				case ClipType.ctDifference: return Clipper2Lib.ClipType.Difference;
				default: return Clipper2Lib.ClipType.Xor;
			}
		}

		/// <summary>
		/// Clipper2 takes one fill rule for subject and clip alike.
		/// </summary>
		static FillRule Convert(PolyFillType subjFillType, PolyFillType clipFillType)
		{
			if (subjFillType != clipFillType)
				throw new NotSupportedException("The subject and clip fill types must be the same.");
			switch (subjFillType)
			{
				case PolyFillType.pftEvenOdd: return FillRule.EvenOdd;
				case PolyFillType.pftNonZero: return FillRule.NonZero;
				case PolyFillType.pftPositive: return FillRule.Positive;
				default: return FillRule.Negative;
			}
		}

		/// <summary>
		/// An open path (closed = false) can only be a subject.
		/// </summary>
		public void AddPath(List<IntPoint> pg, PolyType polyType, bool closed)
		{
			AddPaths(new List<List<IntPoint>>() { pg }, polyType, closed);
		}

		public void AddPaths(List<List<IntPoint>> ppg, PolyType polyType, bool closed)
		{
			Paths64 paths = ToPaths64(ppg);
			if (!closed)
			{
				if (polyType != PolyType.ptSubject)
					throw new ArgumentException("AddPath: Open paths must be subject.");
				clipper.AddOpenSubject(paths);
			}
			else if (polyType == PolyType.ptSubject)
				clipper.AddSubject(paths);
			else
				clipper.AddClip(paths);
		}

		/// <summary>
		/// Removes the paths added so far.
		/// </summary>
		public void Clear()
		{
			clipper.Clear();
		}

		public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType fillType = PolyFillType.pftEvenOdd)
		{
			return Execute(clipType, solution, fillType, fillType);
		}

		/// <summary>
		/// The solution is emptied first. The added paths stay for a further Execute.
		/// </summary>
		public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType subjFillType, PolyFillType clipFillType)
		{
			var result = new Paths64();
			bool succeeded = clipper.Execute(Convert(clipType), Convert(subjFillType, clipFillType), result);
			solution.Clear();
			solution.AddRange(ToIntPoints(result));
			return succeeded;
		}

		public bool Execute(ClipType clipType, PolyTree polytree, PolyFillType fillType = PolyFillType.pftEvenOdd)
		{
			var tree = new PolyTree64();
			var openPaths = new Paths64();
			bool succeeded = clipper.Execute(Convert(clipType), Convert(fillType, fillType), tree, openPaths);
			polytree.Fill(tree, openPaths);
			return succeeded;
		}

		/// <summary>
		/// True when the polygon's area is positive or zero (counter-clockwise with Y up).
		/// </summary>
		public static bool Orientation(List<IntPoint> poly)
		{
			return Clipper2Lib.Clipper.IsPositive(ToPath64(poly));
		}

		public static List<List<IntPoint>> OpenPathsFromPolyTree(PolyTree polytree)
		{
			return new List<List<IntPoint>>(polytree.m_OpenPaths);
		}
	}

	public class ClipperOffset
	{
		readonly Clipper2Lib.ClipperOffset offset;

		/// <summary>
		/// The arc tolerance is in the same units as the points.
		/// </summary>
		public ClipperOffset(double miterLimit = 2.0, double arcTolerance = 0.25)
		{
			offset = new Clipper2Lib.ClipperOffset(miterLimit, arcTolerance, false, false);
		}

		public void AddPaths(List<List<IntPoint>> paths, JoinType joinType, EndType endType)
		{
			offset.AddPaths(Clipper.ToPaths64(paths), Convert(joinType), Convert(endType));
		}

		public void Clear()
		{
			offset.Clear();
		}

		static Clipper2Lib.JoinType Convert(JoinType joinType)
		{
			switch (joinType)
			{
				case JoinType.jtSquare: return Clipper2Lib.JoinType.Square;
				case JoinType.jtRound: return Clipper2Lib.JoinType.Round;
				default: return Clipper2Lib.JoinType.Miter;
			}
		}

		static Clipper2Lib.EndType Convert(EndType endType)
		{
			switch (endType)
			{
				case EndType.etClosedPolygon: return Clipper2Lib.EndType.Polygon;
				case EndType.etClosedLine: return Clipper2Lib.EndType.Joined;
				case EndType.etOpenButt: return Clipper2Lib.EndType.Butt;
				case EndType.etOpenSquare: return Clipper2Lib.EndType.Square;
				default: return Clipper2Lib.EndType.Round;
			}
		}

		/// <summary>
		/// Grows the added paths by delta (a negative delta shrinks closed ones) into solution,
		/// which is emptied first.
		/// </summary>
		public void Execute(ref List<List<IntPoint>> solution, double delta)
		{
			var result = new Paths64();
			offset.Execute(delta, result);
			solution.Clear();
			solution.AddRange(Clipper.ToIntPoints(result));
		}

		public void Execute(ref PolyTree solution, double delta)
		{
			var tree = new PolyTree64();
			offset.Execute(delta, tree);
			solution.Fill(tree, null);
		}
	}
}
