/*
 * Computes the monster-mode race camera from the car's focus point, using static state kept
 * between calls. MonsterNormal records recent motion samples in a 40-slot ring and averages them
 * into a speed factor. That factor pushes the camera further right and higher. The result is then
 * blended with the previous camera position to damp jitter. ResetMeanVelo clears the samples.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Racing.Monster
{
	public class Camera
	{
		public static Camera3D.PosLookAtUp Update() { return MonsterNormal(); }

		private static Camera3D.PosLookAtUp MonsterLookAroundAutomatic()
		{
			// The argument is the elapsed fraction of a 10-second cycle, and the offset is scaled
			// by 20 around the focus.
			Vector2 moveInC = Utils.MoveInCircle(((float)MelradexGame.gameTime.TotalGameTime.TotalSeconds / 10) % 1);
			Vector3 cameraPos = Car.Instance.PositionOfCameraFocus + (Vector3.Right * moveInC.X + Vector3.Forward * moveInC.Y) * 20 + Car.Instance.FinalTransform.Up * Car.Instance.TotalHeight * 0.75f;
			return new Camera3D.PosLookAtUp(cameraPos, Car.Instance.PositionOfCameraFocus + Car.Instance.FinalTransform.Up * Car.Instance.TotalHeight / 2);
		}

    public static Vector3? FocusSmoothedPos = null;
    public static Vector3? PreviousPos = null;
    /// <summary>
    /// Builds a new zero-filled 40-element array on every read.
    /// </summary>
    static Vector4[] InitializePreviousVelos
    {
      get
      {
        var result = new Vector4[40];
        for (int i = 0; i < result.Length; i++)
          result[i] = Vector4.Zero;
        return result;
      }
    }
    static Vector4[] PreviousVelos = InitializePreviousVelos;
    static int PreviousVelosIndex = 0;

    /// <summary>
    /// Averages all 40 slots, including zero slots not yet written, so a single sample v after a
    /// reset gives only v/40.
    /// </summary>
    static Vector4 MeanVelo
    {
      get
      {
        Vector4 result = Vector4.Zero;
        foreach (var v in PreviousVelos)
          result += v;
        return result / PreviousVelos.Length;
      }
    }

    public static void ResetMeanVelo()
    {
      for (int i = 0; i < PreviousVelos.Length; i++)
        PreviousVelos[i] = Vector4.Zero;
    }

    /// <summary>
    /// Returns the default Ingame camera.
    /// </summary>
    private static Camera3D.PosLookAtUp MonsterNormal()
    {
      var focus = Car.Instance.PositionOfCameraFocus;

      Vector3 velo;
      // Samples and the previous position change only on gameplay updates, so other frames reuse
      // the same mean.
      if (MelradexGame.UpdateGameplay)
      {
        velo = PreviousPos == null ? Vector3.Zero : focus - PreviousPos.Value;
        PreviousPos = focus;
        // X and Y are left zero: the sample keeps only the Z motion of the focus point and, in W,
        // the wanted rotation times half of MaxVelo.
        PreviousVelos[PreviousVelosIndex] = Vector4.UnitZ * velo.Z + Vector4.UnitW * Car.Instance.WantedRotation * Car.Instance.MaxVelo / 2;
        PreviousVelosIndex = (PreviousVelosIndex + 1) % PreviousVelos.Length;
      }

      var meanVelo = MeanVelo;
      meanVelo.W = Math.Abs(meanVelo.W);
      var meanVeloXYZ = new Vector3(meanVelo.X, meanVelo.Y, meanVelo.Z); // without the W
      // Dead zone: the length shrinks by 0.2 / MaxVelo. With MaxVelo 10, lengths up to 0.02 become
      // zero, and 0.05 becomes 0.03.
      if (meanVeloXYZ.Length() * Car.Instance.MaxVelo > 0.2f)
        meanVeloXYZ -= Vector3.Normalize(meanVeloXYZ) * 0.2f / Car.Instance.MaxVelo;
      else
        meanVeloXYZ = Vector3.Zero;
      float fVelo = Utils.clampRatio((meanVeloXYZ.Length() + meanVelo.W) / Car.Instance.MaxVelo);

      Vector3 pos;
      // The final Math.Max factor multiplies only the upward term, so the lift vanishes when the
      // car's up vector points downward. While spawning, both speed offsets are zero.
      pos =
        (Car.Instance.PositionOfCameraFocus
        + Car.Instance.WheelDirectionOrtho * Car.Instance.TotalHeight / 2 * Car.Instance.sens.SignedFactor
        + Vector3.Right * 12
        + Vector3.Right * (Car.Instance.Spawning ? 0 : MathHelper.Lerp(0, 16, Utils.SmoothStep(fVelo)))
        + Vector3.Up * (Car.Instance.Spawning ? 0 : MathHelper.Lerp(1, 7, fVelo))
        * Math.Max(0, Car.Instance.FinalTransform.Up.Y)
        );

      if(meanVeloXYZ != Vector3.Zero && !Car.Instance.Spawning)
        pos += Vector3.Normalize(meanVeloXYZ) * Utils.SmoothStep(fVelo) * 1;

      // Moves 15% toward the last stored position. This is skipped while spawning or when gameplay
      // is not updating, so the camera snaps directly there.
      if (FocusSmoothedPos != null && !Car.Instance.Spawning && MelradexGame.UpdateGameplay)
      {
				pos = Vector3.Lerp(pos, FocusSmoothedPos.Value, 0.15f);
      }

			FocusSmoothedPos = pos;
      // Looks along -X, back toward the car from its right side.
      return new Camera3D.PosLookAtUp(pos, pos + Vector3.Left);
    }
  }
}
