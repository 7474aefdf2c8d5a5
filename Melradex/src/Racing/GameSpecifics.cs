/*
 * Holds one game's read-only configuration: car specs, lighting, songs, tracks, skid marks, bot
 * behaviour and bounding-box settings. Constructing an instance makes it the global
 * GameSpecifics.Data and sets CarHandling.Current; the rest of the game, ContentLoad among it,
 * reads its settings through Data. Static helpers give a cycle of nine default car colours by car
 * ID and two bot racing-line functions that fit the BotRacingLine delegate.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Racing
{
	public class GameSpecifics
	{
		/// <summary>
		/// Assigned by the constructor, so the most recently constructed instance is the one in
		/// use.
		/// </summary>
		public static GameSpecifics Data;

		/// <summary>
		/// PiOver4 divided by 10 gives about 0.0785 radians, which is 4.5 degrees.
		/// </summary>
		public static readonly float PitchMaxAngle_Default = MathHelper.PiOver4 / 10f;
        /// <summary>
        /// Scaling by 9/7 gives about (0, 0.0926, 0.1543).
        /// </summary>
        public static readonly Vector3 CamChasePos_Default = new Vector3(0, 0.072f, 0.12f) * 9f / 7f;

		public delegate Car CarConstructorDelegate();
		public delegate string CarModelNameDelegate(int specID);
		public delegate float BotRacingLine(float signedAngle_TurnSharpness, int car);

		public readonly MelradexGame.ID GameID;

		public readonly string GameName;
		public readonly bool SupportFullHD;
		public readonly int CarCountMax;
		public readonly bool SupportMultiPlayer;
		public readonly bool BufferedUpdate;

		public readonly List<RaceLogic.NameAndNumber> NamesAndNumbers;

		/// <summary>
		/// Derived from Specs, so it always equals the number of car specification entries.
		/// </summary>
		public int NbModels { get { return Specs.Length; } }
		public readonly CarSpecifications[] Specs;
		public readonly CarConstructorDelegate CarConstructor;

		public readonly Vector3 LightDir, LightDiffuse, LightAmbient;

		public readonly List<string> SongList;
		public readonly List<int> LapCountChoices;

		public readonly Progression.LockCondition[] LockConditions;

		public readonly string RoadTexture;

		public readonly string WheelModel;

		public readonly string TrackDataDirectory;
		public readonly List<int> TrackDataIndexes;

		public readonly Color SkidColor;
		public readonly BlendState SkidBlend;

		public readonly float GradinLengthFactor;

		public readonly BotRacingLine BotRacingLineCallback;

		public readonly string BoneForBoundingBox;
		public readonly Vector3 BBoxScale;

#region Built-In Colors Support

        /// <summary>
        /// Turns the car's default colour ratio into a colour through the colour callback, then
        /// wraps it in a SolidTexture.
        /// </summary>
        public static SolidTexture CarColors_9Defaults(int carID)
        {
            return new SolidTexture(Melradex.Menus3D.Menu3DItemChoiceColor.CallbackColor.ColorByRatioStatic(CarColorRatios_9Defaults(carID)));
        }

        private static float CarColorRatios_9Defaults(int carID)
        {
            // Car IDs cycle through nine colours; for example, car 10 gets case 1, white. A
            // negative carID gives a negative remainder in C#, reaches the default and throws.
            switch (carID % 9)
            {
                case 0:
                    return Melradex.Menus3D.Menu3DItemChoiceColor.CallbackColor.FindColorRatio(Color.Black);

                case 1:
                    return Melradex.Menus3D.Menu3DItemChoiceColor.CallbackColor.FindColorRatio(Color.White);

                case 2:
                    return Melradex.Menus3D.Menu3DItemChoiceColor.CallbackColor.FindColorRatio(Color.Red);

                case 3:
                    // Cases 3, 4, 6 and 7 use fixed ratios rather than a colour lookup.
                    return 0.3383f;

                case 4:
                    return 0.4152f;

                case 5:
                    return Melradex.Menus3D.Menu3DItemChoiceColor.CallbackColor.FindColorRatio(new Color(new Vector3(0, 0.627451f, 0)));

                case 6:
                    return 0.6887f;

                case 7:
                    return 0.77843f;

                case 8:
                    return Melradex.Menus3D.Menu3DItemChoiceColor.CallbackColor.FindColorRatio(new Color(new Vector3(0.49803922f, 0.2f, 0.0f)));

                default:
                    throw new ImpossibleException();
            }
        }

        #endregion

#region BotRacingLine

        public static float BotRacingLine_Oval(float signedAngle_TurnSharpness, int car)
        {
            // A negative angle gives addDistance 1. Otherwise the value is the angle divided by
            // PiOver2. After the scale and subtraction, angle 0 returns 1, PiOver4 returns 1 -
            // 1.25 = -0.25, and a negative angle returns -1.5.
            float addDistance = signedAngle_TurnSharpness < 0 ? 1 : signedAngle_TurnSharpness / MathHelper.PiOver2;
            addDistance *= 2.5f;
            addDistance = 1f - addDistance;
            return addDistance;
        }

        public static float BotRacingLine_DirtTrack(float signedAngle_TurnSharpness, int car)
        {
            // The cast makes this float division, spreading cars from 0 to 1 by ID: car 0 gives 0,
            // car 9 gives 1, and car 13 gives 3/9, about 0.333.
            float addDistance = (float)(car % 10) / 9;
            // On the lap after ResetOnLap, while the car's area index is below 2, the value moves
            // 80% of the way toward 0.5; 0 becomes 0.4 and 1 becomes 0.6.
            if ((Car.Items[car].Lap == RaceLogic.Instance.ResetOnLap + 1) && Car.DisplayData.CurrentUpdate.CarInfos[car].areaIndex < 2)
                return MathHelper.Lerp(addDistance, 0.5f, 0.8f);
            return addDistance;
        }

        #endregion

        public GameSpecifics(MelradexGame.ID gameID, string gameName, bool supportFullHD, int carCountMax, bool SupportMultiPlayer, bool BufferedUpdate, List<RaceLogic.NameAndNumber> namesAndNumbers,
            CarSpecifications[] specs, CarConstructorDelegate carConstructor,
            Vector3 lightDir, Vector3 lightDiffuse, Vector3 lightAmbient, List<string> songList, List<int> lapCountChoices, Progression.LockCondition[] lockConditions,
            string RoadTexture, CarHandling carHandling, string WheelModel, string TrackDataDirectory, List<int> TrackDataIndexes,
            Color SkidColor, BlendState SkidBlend, float GradinLengthFactor, BotRacingLine BotRacingLineCallback,
            string BoneForBoundingBox, Vector3 BBoxScale)
		{
			// Data is published before any field is filled, so code reading it during construction
			// would see this instance still empty.
			Data               = this;

			GameID                           = gameID;

			GameName                         = gameName;
			SupportFullHD                    = supportFullHD;
			CarCountMax                      = carCountMax;
			this.SupportMultiPlayer          = SupportMultiPlayer;
			this.BufferedUpdate              = BufferedUpdate;

			NamesAndNumbers                  = namesAndNumbers;

			Specs							 = specs;
			CarConstructor                   = carConstructor;

			this.LightDir                    = lightDir;
			LightDiffuse                     = lightDiffuse;
			LightAmbient                     = lightAmbient;

			this.SongList                    = songList;
			this.LapCountChoices             = lapCountChoices;

			this.LockConditions              = lockConditions;

			this.RoadTexture                 = RoadTexture;

			this.WheelModel                  = WheelModel;

			this.TrackDataDirectory          = TrackDataDirectory;
			this.TrackDataIndexes            = TrackDataIndexes;

			this.SkidColor                   = SkidColor;
			this.SkidBlend                   = SkidBlend;

			this.GradinLengthFactor          = GradinLengthFactor;

			this.BotRacingLineCallback       = BotRacingLineCallback;

			this.BoneForBoundingBox          = BoneForBoundingBox;
			this.BBoxScale                   = BBoxScale;

			// The handling is not stored as a field; it only becomes the global
			// CarHandling.Current, which ContentLoad reads when it creates RaceLogic.
			CarHandling.Current              = carHandling;
		}
	}
}
