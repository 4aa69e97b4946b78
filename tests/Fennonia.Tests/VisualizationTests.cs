/*
 * Checks the Visualization data types: cell and attribute lookup on a triangle mesh, shallow and
 * deep copies, bounding boxes, XML round trips, undirected line equality, point arithmetic and
 * colour clamping. Mesh builds the fixed three-point mesh that several tests share. RoundTrip
 * writes a data object inside a data element tagged with its type's full name, then creates that
 * type from the name and has it read its own XML back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Xunit;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>The rules of the Visualization data types that the geometry modules rest on.</summary>
	public class VisualizationTests
	{
		static TriangleMesh Mesh()
		{
			var mesh = new TriangleMesh();
			// The third point (0, 2, -1) gives the largest y, 2, that the shallow copy test checks
			// the bounding box against.
			mesh.Points = UniformDataArray.FromArray(new Point3D[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 2, -1) });
			// The second line runs from 2 to 1 and is undirected, so after a round trip it equals
			// Line(1, 2).
			mesh.AddCells("edges", UniformDataArray.FromArray(new Line[] { new Line(0, 1), new Line(2, 1, false) }));
			mesh.AddCells("tris", UniformDataArray.FromArray(new Triangle[] { new Triangle(0, 1, 2) }));
			mesh.AddCellAttrs("tris", "ids", UniformDataArray.FromArray(new Integer[] { 7 }));
			mesh.AddPointAttrs("heights", UniformDataArray.FromArray(new Scalar[] { 0.5, 1, 1.5 }));
			return mesh;
		}

		static T RoundTrip<T>(T data) where T : IDataObject
		{
			var text = new StringWriter();
			var writer = new XmlTextWriter(text);
			writer.WriteStartElement("data");
			// The full type name lets Globals.FindType pick the class to create on reading.
			writer.WriteAttributeString("type", data.GetType().FullName);
			data.WriteData(writer);
			writer.WriteEndElement();
			writer.Flush();
			var reader = new XmlTextReader(new StringReader(text.ToString()));
			// One Read moves onto the data element, so GetAttribute can see its type and ReadData
			// starts there.
			reader.Read();
			var read = (T)Activator.CreateInstance(Globals.FindType(reader.GetAttribute("type")));
			read.ReadData(reader);
			return read;
		}

		[Fact]
		public void UnstrGridFindsCellsAndAttributesByNameAndType()
		{
			var mesh = Mesh();
			Assert.Equal(new[] { "edges", "tris" }, mesh.GetCellIds());
			Assert.Same(mesh.GetCells("tris"), mesh.GetCells(typeof(Triangle)).Single());
			// An unknown cell name gives null rather than throwing.
			Assert.Null(mesh.GetCells("quads"));
			Assert.Empty(mesh.GetCellAttrsIds("edges"));
			Assert.Equal(new[] { "heights" }, mesh.GetPointAttrsIds());
			Assert.Same(mesh.GetPointAttrs("heights"), mesh.GetPointAttrs(typeof(Scalar))[0]);
			Assert.True(mesh.CheckConsistence());
			// Two values for three points break the rule that point attributes have one value per
			// point, so CheckConsistence turns false.
			mesh.AddPointAttrs("short", new UniformDataArray(typeof(Scalar), 2));
			Assert.False(mesh.CheckConsistence());
		}

		[Fact]
		public void ShallowCopySharesTheArraysButNotTheirLists()
		{
			var mesh = Mesh();
			var copy = mesh.ShallowCopy();
			Assert.IsType<TriangleMesh>(copy);
			Assert.Same(mesh.Points, copy.Points);
			copy.AddPointAttrs("more", new UniformDataArray(typeof(Scalar), 3));
			// Neither adding an attribute nor replacing Points on the copy reaches the original,
			// whose bounding box still has max y 2.
			copy.Points = new UniformDataArray(typeof(Point3D), 3);
			Assert.False(mesh.ContainsPointAttrs("more"));
			Assert.Equal(2.0, mesh.BoundingBox.MaxPoint[1]);
		}

		[Fact]
		public void BoundingBoxSpansThePointsOfAnyDimension()
		{
			var box = new BoundingBox(UniformDataArray.FromArray(new PointND[] { new PointND(new double[] { 1, -1, 0, 2 }), new PointND(new double[] { 3, 1, 0, 2 }) }));
			Assert.Equal(new double[] { 1, -1, 0, 2 }, Enumerable.Range(0, 4).Select(j => box.MinPoint[j]));
			Assert.Equal(new double[] { 2, 0, 0, 2 }, Enumerable.Range(0, 4).Select(j => box.MidPoint[j]));
			// The diagonal runs from min to max: sqrt(2² + 2² + 0 + 0) = sqrt(8).
			Assert.Equal(Math.Sqrt(8), box.MaxDiag, 12);
		}

		[Fact]
		public void DeepCopyOfAnArrayCopiesItsElements()
		{
			// The null element must come back as null from DeepCopy.
			var points = UniformDataArray.FromArray(new Point3D[] { new Point3D(1, 2, 3), null });
			var copy = (UniformDataArray)points.DeepCopy();
			((Point3D)copy[0]).X = 9;
			Assert.Equal(1.0, ((Point3D)points[0]).X);
			Assert.IsType<Point3D[]>(copy.Array);
			Assert.Null(copy[1]);
			Assert.NotEqual(points.ModificationTime, copy.ModificationTime);
		}

		[Fact]
		public void AGridComesBackFromItsXml()
		{
			var read = RoundTrip(Mesh());
			Assert.IsType<TriangleMesh>(read);
			// Comparing ToString checks the summary of points, cells and attributes at once.
			Assert.Equal(Mesh().ToString(), read.ToString());
			Assert.Equal(-1.0, ((Point3D)read.Points[2]).Z);
			Assert.Equal(new Line(1, 2), read.GetCells("edges")[1]);
			Assert.Equal(2, ((Triangle)read.GetCells("tris")[0]).V3);
			Assert.Equal(7, ((Integer)read.GetCellAttrs("tris", "ids")[0]).Value);
			Assert.Equal(1.5, ((Scalar)read.GetPointAttrs("heights")[2]).Value);
		}

		[Fact]
		public void AnArrayOfAnyDimensionKeepsItsIndicesInXml()
		{
			var volume = new FennoniaArray(typeof(IDataObject), 2, 3, 2);
			volume[1, 2, 0] = new ColorRGBA(1, 2, 3, 4);
			volume[0, 1, 1] = new Scalar(0.25);
			var read = RoundTrip(volume);
			Assert.Equal(new[] { 2, 3, 2 }, read.Lengths);
			Assert.Equal("1 2 3 4", read[1, 2, 0].ToString());
			Assert.Equal(new Scalar(0.25), read[0, 1, 1]);
			// Only the 2 set cells of the 12 come back non-null.
			Assert.Equal(2, read.Cast<object>().Count(o => o != null));
			var lengths = read.Lengths;
			// Lengths must hand out a copy: changing it leaves the array's first length at 2.
			lengths[0] = 5;
			Assert.Equal(2, read.Lengths[0]);
		}

		[Fact]
		public void UndirectedLinesAreEqualWhateverTheirOrder()
		{
			Assert.Equal(new Line(1, 4), new Line(4, 1, false));
			// Line(a, b) without a flag matches an undirected reversed line but not a directed
			// one.
			Assert.NotEqual(new Line(1, 4), new Line(4, 1, true));
			var edges = new Dictionary<Line, int> { { new Line(2, 5, false), 1 } };
			// Reversed undirected lines must hash alike to be found as dictionary keys.
			Assert.True(edges.ContainsKey(new Line(5, 2, false)));
		}

		[Fact]
		public void PointMaths()
		{
			var a = new Point3D(1, 0, 0);
			var b = new Point3D(0, 2, 0);
			// (1, 0, 0) × (0, 2, 0) = (0, 0, 2).
			Assert.Equal("(0, 0, 2)", a.CrossProduct(b).ToString());
			Assert.Equal(0.0, a.DotProduct(b));
			Assert.Equal(Math.Sqrt(5), (a - b).Abs(), 12);
			Assert.Equal(5.0, a.SquareDistanceTo(b));
			// (1, 2, 0) * 2 / 4 = (0.5, 1, 0).
			Assert.Equal("(0.5, 1, 0)", ((a + b) * 2 / 4).ToString());
			Assert.Equal("(-1, 0, 0)", (-a).ToString());
			Assert.Equal("(1, 0, 0)", new Transform3D().Transform(a).ToString());
		}

		[Fact]
		public void ColoursFromFractionsAreClampedToBytes()
		{
			var c = new ColorRGBA(1.2f, 0.5f, -1f);
			// 1.2 clamps to 255, 0.5 * 255 = 127.5 rounds to 128, -1 clamps to 0, and alpha
			// defaults to 255.
			Assert.Equal(new byte[] { 255, 128, 0, 255 }, new[] { c.Red, c.Green, c.Blue, c.Alpha });
			// GetInt packs alpha, red, green and blue from the high byte down: FF, FF, 80, 00.
			Assert.Equal(unchecked((int)0xFFFF8000), c.GetInt());
			Assert.Equal(128 / 255f, c.GreenF);
		}
	}
}
