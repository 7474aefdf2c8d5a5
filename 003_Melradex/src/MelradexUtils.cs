using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Melradex
{
	public static class Utils
	{
		public static void assertStatic(bool condition, string message) { throw new NotImplementedException(); }
		public static BoundingBox BoundingBoxTransformed(BoundingBox box, Matrix transform) { throw new NotImplementedException(); }
		public static void BreakDebugger() { throw new NotImplementedException(); }
		public static Vector3 CatmullRom3D(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float amount) { throw new NotImplementedException(); }
		public static double clampRatio(double v) { throw new NotImplementedException(); }
		public static float clampRatio(float v) { throw new NotImplementedException(); }
		public static Vector2 ClampVector(Vector2 v, float maxLength) { throw new NotImplementedException(); }
		public static Color ColorWithAlpha(Color c, float alpha) { throw new NotImplementedException(); }
		public static int CountEnumValues<T>() { throw new NotImplementedException(); }
		public static void DebugOut(Exception e) { throw new NotImplementedException(); }
		public static void DebugOut(string message) { throw new NotImplementedException(); }
		public static float decrementRatio(float value, int steps) { throw new NotImplementedException(); }
		public static int[] Directions1D { get; set; }
		public static string Format_TimeSpan(TimeSpan t) { throw new NotImplementedException(); }
		public static string Format_TimeSpan(TimeSpan t, bool showSign) { throw new NotImplementedException(); }
		public static Vector3 LerpVector3(Vector3 a, Vector3 b, float amount) { throw new NotImplementedException(); }
		public static int Modulo(int value, int modulo) { throw new NotImplementedException(); }
		public static Vector2 MoveInCircle(float ratio) { throw new NotImplementedException(); }
		public static readonly string newLine;
		public static readonly char newLineChar;
		public static Vector2 PointToVec2(this Point p) { throw new NotImplementedException(); }
		public static Random Random { get; set; }
		public static bool RandomBool { get; set; }
		public static float RandomRatio { get; set; }
		public static void RandomReset() { throw new NotImplementedException(); }
		public static void Rectangle_GetCorners(Rectangle rec, Point[] corners) { throw new NotImplementedException(); }
		public static float ScalarDecreaseRangeLinear(float value, float step) { throw new NotImplementedException(); }
		public static void ShowMarketPlace_DontRaiseException(PlayerIndex playerIndex) { throw new NotImplementedException(); }
		public static float SmoothStep(float ratio) { throw new NotImplementedException(); }
		public static void Swap<T>(ref T a, ref T b) { throw new NotImplementedException(); }
		public static IEnumerable<Vector3> TransformList(Vector3[] points, Matrix transform) { throw new NotImplementedException(); }
		public class Input
		{
			public enum PressOrRelease
			{
				Pressed, Release
			}
		}
	}
	public static class MyMath
	{
		public static double AngleRadBetweenVectors(Vector2 a, Vector2 b) { throw new NotImplementedException(); }
		public static double AngleRadFromVectorNorm(Vector2 normalizedVector) { throw new NotImplementedException(); }
		public static float AngleRadSigned_BetweenVectors(Vector3 a, Vector3 b, Vector3 up) { throw new NotImplementedException(); }
		public static float AngleRadUnsigned_BetweenVectors(Vector3 a, Vector3 b) { throw new NotImplementedException(); }
		public static float DotProducts_MultiplyedByPiOver2_BetweenVectors(Vector3 a, Vector3 b) { throw new NotImplementedException(); }
		public static Matrix MatrixRotationAxisCenter(Vector3 center, Vector3 axis, float angle) { throw new NotImplementedException(); }
		public static float SqrtN(float value, int n) { throw new NotImplementedException(); }
		public static Vector2 Vector2Orthogonal(Vector2 v) { throw new NotImplementedException(); }
		public static Vector3 Vector3OrthX(Vector3 v) { throw new NotImplementedException(); }
		public static Vector3 VectorProjection(Vector3 onto, Vector3 v) { throw new NotImplementedException(); }
	}
}
