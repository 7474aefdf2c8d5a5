using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Melradex
{
	public static class Utils
	{
		public static readonly string newLine = "\n";
		public static readonly char newLineChar = '\n';

		/// <summary>
		/// Gear checks try one step down, then one step up.
		/// </summary>
		public static int[] Directions1D { get; } = { -1, 1 };

		#region Debug

		public static void DebugOut(string message)
		{
			System.Diagnostics.Debug.WriteLine(message);
			Console.Error.WriteLine(message);
		}

		public static void DebugOut(Exception e)
		{
			DebugOut(e.ToString());
		}

		public static void BreakDebugger()
		{
			if (Debugger.IsAttached)
				Debugger.Break();
		}

		public static void assertStatic(bool condition, string message)
		{
			if (condition)
				return;
			DebugOut("Assertion failed: " + message);
			BreakDebugger();
		}

		#endregion

		#region Ratios and scalars

		public static float clampRatio(float v)
		{
			return MathHelper.Clamp(v, 0f, 1f);
		}

		public static double clampRatio(double v)
		{
			return Math.Max(0d, Math.Min(1d, v));
		}

		/// <summary>
		/// Lowers value by 1/steps, so a full ratio reaches 0 after steps calls.
		/// </summary>
		public static float decrementRatio(float value, int steps)
		{
			return Math.Max(0f, value - 1f / steps);
		}

		/// <summary>
		/// Moves value towards 0 by step, without crossing 0.
		/// </summary>
		public static float ScalarDecreaseRangeLinear(float value, float step)
		{
			return value > 0 ? Math.Max(0f, value - step) : Math.Min(0f, value + step);
		}

		/// <summary>
		/// Cubic ease in and out of a ratio clamped to 0..1.
		/// </summary>
		public static float SmoothStep(float ratio)
		{
			return MathHelper.SmoothStep(0f, 1f, clampRatio(ratio));
		}

		/// <summary>
		/// Remainder in 0..modulo-1 for negative values too: Modulo(-1, 5) is 4.
		/// </summary>
		public static int Modulo(int value, int modulo)
		{
			return ((value % modulo) + modulo) % modulo;
		}

		public static void Swap<T>(ref T a, ref T b)
		{
			T t = a;
			a = b;
			b = t;
		}

		public static int CountEnumValues<T>()
		{
			return Enum.GetValues(typeof(T)).Length;
		}

		#endregion

		#region Vectors and geometry

		/// <summary>
		/// Point on the unit circle: ratio 0 is (1, 0), 0.25 is (0, 1), 1 is back at the start.
		/// </summary>
		public static Vector2 MoveInCircle(float ratio)
		{
			double angle = ratio * MathHelper.TwoPi;
			return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
		}

		public static Vector2 ClampVector(Vector2 v, float maxLength)
		{
			float length = v.Length();
			return length > maxLength ? v * (maxLength / length) : v;
		}

		public static Vector3 CatmullRom3D(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float amount)
		{
			return Vector3.CatmullRom(p0, p1, p2, p3, amount);
		}

		public static Vector3 LerpVector3(Vector3 a, Vector3 b, float amount)
		{
			return Vector3.Lerp(a, b, amount);
		}

		public static Vector2 PointToVec2(this Point p)
		{
			return new Vector2(p.X, p.Y);
		}

		public static Color ColorWithAlpha(Color c, float alpha)
		{
			return new Color(c.R, c.G, c.B, (byte)(clampRatio(alpha) * 255));
		}

		/// <summary>
		/// Corners in the order top-left, top-right, bottom-left, bottom-right.
		/// </summary>
		public static void Rectangle_GetCorners(Rectangle rec, Point[] corners)
		{
			corners[0] = new Point(rec.Left, rec.Top);
			corners[1] = new Point(rec.Right, rec.Top);
			corners[2] = new Point(rec.Left, rec.Bottom);
			corners[3] = new Point(rec.Right, rec.Bottom);
		}

		public static IEnumerable<Vector3> TransformList(Vector3[] points, Matrix transform)
		{
			foreach (Vector3 p in points)
				yield return Vector3.Transform(p, transform);
		}

		/// <summary>
		/// Axis-aligned box holding the eight transformed corners of box.
		/// </summary>
		public static BoundingBox BoundingBoxTransformed(BoundingBox box, Matrix transform)
		{
			return BoundingBox.CreateFromPoints(TransformList(box.GetCorners(), transform));
		}

		#endregion

		#region Random

		const int RandomSeed = 0;
		static Random random = new Random(RandomSeed);

		public static Random Random { get { return random; } }
		public static float RandomRatio { get { return (float)random.NextDouble(); } }
		public static bool RandomBool { get { return random.Next(2) == 0; } }

		/// <summary>
		/// Restarts the sequence, so what follows repeats from race to race.
		/// </summary>
		public static void RandomReset()
		{
			random = new Random(RandomSeed);
		}

		#endregion

		/// <summary>
		/// Minutes show only when above zero: "07.25", "1:07.25"; showSign adds "+" to values of 0
		/// and above, negative values always get "-".
		/// </summary>
		public static string Format_TimeSpan(TimeSpan t, bool showSign)
		{
			string sign = t < TimeSpan.Zero ? "-" : (showSign ? "+" : "");
			t = t.Duration();
			string seconds = t.Seconds.ToString("00") + "." + (t.Milliseconds / 10).ToString("00");
			int minutes = (int)t.TotalMinutes;
			return sign + (minutes > 0 ? minutes + ":" + seconds : seconds);
		}

		public static string Format_TimeSpan(TimeSpan t)
		{
			return Format_TimeSpan(t, false);
		}

		/// <summary>
		/// The store refuses players who are not signed in; that refusal is only logged.
		/// </summary>
		public static void ShowMarketPlace_DontRaiseException(PlayerIndex playerIndex)
		{
			try
			{
				Guide.ShowMarketplace(playerIndex);
			}
			catch (Exception e)
			{
				DebugOut(e);
			}
		}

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
		/// <summary>
		/// Signed angle that turns b onto a, counter-clockwise positive: (-1, 0) against UnitY is
		/// +π/2, so CreateRotationX of it turns the Y axis onto (0, a.Y, -a.X).
		/// </summary>
		public static double AngleRadBetweenVectors(Vector2 a, Vector2 b)
		{
			return Math.Atan2(b.X * a.Y - b.Y * a.X, Vector2.Dot(a, b));
		}

		/// <summary>
		/// Polar angle of a unit vector: UnitX is 0, UnitY is π/2.
		/// </summary>
		public static double AngleRadFromVectorNorm(Vector2 normalizedVector)
		{
			return Math.Atan2(normalizedVector.Y, normalizedVector.X);
		}

		public static float AngleRadUnsigned_BetweenVectors(Vector3 a, Vector3 b)
		{
			float dot = Vector3.Dot(Vector3.Normalize(a), Vector3.Normalize(b));
			return (float)Math.Acos(MathHelper.Clamp(dot, -1f, 1f));
		}

		/// <summary>
		/// Positive when a turns onto b counter-clockwise about up, so (next tangent, this tangent)
		/// is positive for a right turn.
		/// </summary>
		public static float AngleRadSigned_BetweenVectors(Vector3 a, Vector3 b, Vector3 up)
		{
			float angle = AngleRadUnsigned_BetweenVectors(a, b);
			return Vector3.Dot(Vector3.Cross(a, b), up) < 0 ? -angle : angle;
		}

		/// <summary>
		/// Cheap signed turn from direction b (behind) to direction a (ahead) about Vector3.Up,
		/// positive to the right: the dot of a with the right of b, times π/2, so a right angle
		/// gives π/2; past a right angle (a against b) it goes on up to ±π.
		/// </summary>
		public static float DotProducts_MultipliedByPiOver2_BetweenVectors(Vector3 a, Vector3 b)
		{
			a = Vector3.Normalize(a);
			b = Vector3.Normalize(b);
			float side = Vector3.Dot(a, Vector3.Normalize(Vector3.Cross(b, Vector3.Up)));
			if (Vector3.Dot(a, b) < 0)
				side = Math.Sign(side) * (2 - Math.Abs(side));
			return side * MathHelper.PiOver2;
		}

		public static Matrix MatrixRotationAxisCenter(Vector3 center, Vector3 axis, float angle)
		{
			return Matrix.CreateTranslation(-center) * Matrix.CreateFromAxisAngle(axis, angle) * Matrix.CreateTranslation(center);
		}

		/// <summary>
		/// Square root taken n times: SqrtN(x, 1) is √x, SqrtN(x, 2) is the fourth root.
		/// </summary>
		public static float SqrtN(float value, int n)
		{
			double v = value;
			for (int i = 0; i < n; i++)
				v = Math.Sqrt(v);
			return (float)v;
		}

		/// <summary>
		/// v turned a quarter clockwise: the ground normal (0, 1) gives the forward direction (1, 0).
		/// </summary>
		public static Vector2 Vector2Orthogonal(Vector2 v)
		{
			return new Vector2(v.Y, -v.X);
		}

		/// <summary>
		/// v turned a quarter about the X axis: forward (0, 0, -1) gives up (0, 1, 0).
		/// </summary>
		public static Vector3 Vector3OrthX(Vector3 v)
		{
			return new Vector3(0, -v.Z, v.Y);
		}

		/// <summary>
		/// v with its component along planeNormal removed, i.e. laid into that plane.
		/// </summary>
		public static Vector3 VectorProjection(Vector3 planeNormal, Vector3 v)
		{
			return v - planeNormal * (Vector3.Dot(v, planeNormal) / planeNormal.LengthSquared());
		}
	}
}
