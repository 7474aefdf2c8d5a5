/*
 * Runs the racing game's one-shot content load as a fixed sequence of stages. Before each stage it
 * sets MelradexGame.ContentLoadString as a progress label. Stages that only matter for racing are
 * skipped when RacingGame.IsThereActuallyRacing is false, and extra stages run for the
 * monster-truck game ID. GameSpecifics.Data is read throughout, so it must already be constructed.
 * One toon Effect is loaded once and handed to several loaders. GC.Collect runs between the
 * heavier stages, and ContentLoadFinished is set only at the very end.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Melradex;
using Melradex.Racing;
using Melradex.Menus3D;

namespace Melradex.Racing
{
    public class ContentLoad
    {
        public static void Callback()
        {
            // The colour callback is prepared first; the leader counter colours further down are
            // built from this same callback's ColorByRatioStatic.
            Menu3DItemChoiceColor.CallbackColor.LoadContent(0.2f);

            MelradexGame.ContentLoadString = "DECALS";
            Decals.LoadContent("Textures/Decals", 15, 0);

            MelradexGame.ContentLoadString = "NUMBERS";
            CarNumber.LoadContent();

            if (RacingGame.IsThereActuallyRacing)
            {
                MelradexGame.ContentLoadString = "PLAYER NAMES";
                PlayerNames.LoadPlayerNames();
            }

            MelradexGame.ContentLoadString = "VFX";
            // This single Effect is shared by the garage, the wheels, the car statics, the
            // environment objects, the counter tower and the tachometer.
            Effect toonEffect = MelradexGame.ContentManager.Load<Effect>("Effects/CartoonEffect");
            if (RacingGame.IsThereActuallyRacing)
                Garage.LoadContent(toonEffect, RacingGame.TechniqueToon);

            if (RacingGame.IsThereActuallyRacing)
            {
                Model wheelModel         = MelradexGame.ContentManager.Load<Model>(RacingGame.PathModelsCar + GameSpecifics.Data.WheelModel);
                Model wheelLowPolyModel  = MelradexGame.ContentManager.Load<Model>(RacingGame.PathModelsCar + GameSpecifics.Data.WheelModel + "LOWPOLY");

                // Only the first mesh part of the first mesh is checked. A wheel over 1200
                // primitives, or a low-poly wheel over 96, aborts the whole load with an
                // exception.
                if (wheelModel.Meshes[0].MeshParts[0].PrimitiveCount > 1200)
                    throw new Exception("wheel has too much Faces/Polygons/Primitives");

                if (wheelLowPolyModel.Meshes[0].MeshParts[0].PrimitiveCount > 96)
                    throw new Exception("wheel LOWPOLY has too much Faces/Polygons/Primitives");

                // The wheels are switched to the toon effect before their first meshes are handed
                // to Car.InitializeStatic.
                Drawing3D_V2.ChangeEffectUsedByModel(wheelModel, toonEffect);
                Drawing3D_V2.ChangeEffectUsedByModel(wheelLowPolyModel, toonEffect);

                MelradexGame.ContentLoadString = "CAR STATIC";
                Car.InitializeStatic(GameSpecifics.Data.NbModels, GameSpecifics.Data.CarCountMax, 0.2f, 1.4f, toonEffect, wheelModel.Meshes[0], wheelLowPolyModel.Meshes[0], GameSpecifics.Data.Specs);
            }

            // The light values from GameSpecifics.Data are set on the shared effect after the
            // loaders above have received it.
            toonEffect.Parameters["LightDirection"].SetValue(GameSpecifics.Data.LightDir);
            toonEffect.Parameters["AmbientLight"].SetValue(GameSpecifics.Data.LightAmbient);
            toonEffect.Parameters["DiffuseLight"].SetValue(GameSpecifics.Data.LightDiffuse);

            toonEffect.Parameters["TextureEnabled"].SetValue(true);

            // This must be assigned before EnvironmentObjects.LoadContent runs in the ENV stage
            // below.
            EnvironmentObjects.overrideEffect = toonEffect;

            if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
            {
                Monster.GhostReplay.LoadContent();
                MelradexGame.ContentLoadString = "LEVEL";
                Monster.Environment.LoadContent();
                Monster.Level.LoadContent();
            }

            MelradexGame.ContentLoadString = "BUFFERS";
            RacingGame.LoadContentCustom();

            MelradexGame.ContentLoadString = "AVATAR CROWD";
            AvatarCrowd.LoadContent(4096, 128);
            if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                AvatarCrowd.LoadContentMonster();

            MelradexGame.ContentLoadString = "SOLID TEX";
            SolidTexture.Initialize();

            MelradexGame.ContentLoadString = "INPUT";
            new InputRacing();

            MelradexGame.ContentLoadString = "CARS OBJ";
            Car.PlayerCarIDs = new Point(0, -1);
            // Builds CarCountMax cars through the game-specific delegate; the Car each call
            // returns is not kept here.
            for (int i = 0; i < GameSpecifics.Data.CarCountMax; ++i)
                GameSpecifics.Data.CarConstructor();

            MelradexGame.ContentLoadString = "CAR ICONS";
            CarIcons.LoadContent(RacingGame.TechniqueToon);

            // These defaults apply only to StockCar; every other game ID uses 0.4 and 0.6 on both
            // axes.
            Vector2 lineCadran = new Vector2(0.55f, 0.7f);
            Vector2 lineGrid = new Vector2(0.75f, 0.8f);

            if (MelradexGame.Id != MelradexGame.ID.StockCar)
            {
                lineCadran = new Vector2(0.4f, 0.4f);
                lineGrid = new Vector2(0.6f, 0.6f);
            }

            // The monster-truck game gets a single red colour. Every other game gets eight
            // colours, two of them from the ratios 0.3383 and 0.6887, which are also cases 3 and 6
            // of the default car colours in GameSpecifics.
            Color[] customLeaderCounterColors = MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck ? new Color[] { Color.Red } :
                new Color[]
                {
                    Menu3DItemChoiceColor.CallbackColor.ColorByRatioStatic(0.3383f),
                    Menu3DItemChoiceColor.CallbackColor.ColorByRatioStatic(0.6887f),
                    Color.Red,
                    new Color(Vector3.One*0.2f),
                    Color.Green,
                    Color.White,
                    Color.Gold,
                    new Color(new Vector3(0.49803922f, 0.2f, 0.0f))
                };

            // The speed argument is CarHandling.Current.MaxSpeed divided by 0.51, or 0 when no
            // handling is set; for example, MaxSpeed 51 gives 100. CarHandling.Current is assigned
            // by the GameSpecifics constructor.
            new RaceLogic(true, CarHandling.Current == null ? 0 : CarHandling.Current.MaxSpeed / 0.51f, 3, lineCadran, lineGrid, GameSpecifics.Data.NamesAndNumbers, customLeaderCounterColors);

            MelradexGame.ContentLoadString = "ENV";
            EnvironmentObjects.LoadContent();
            // Collecting after each large stage keeps garbage from one stage from piling up into
            // the next.
            GC.Collect();

            MelradexGame.ContentLoadString = "MENUS";
            UI.Menus.LoadContent();
            GC.Collect();

            MelradexGame.ContentLoadString = "PROGRESSION";
            Progression.LoadContent();
            GC.Collect();

            Menu3DManager.DeferredRender = true;

            if (RacingGame.IsThereActuallyRacing)
            {
                MelradexGame.ContentLoadString = "COLLISIONS";
                new CarCollisions();
                GC.Collect();
            }

            if (RacingGame.IsThereActuallyRacing)
            {
                MelradexGame.ContentLoadString = "BOT";
                CarBot.LoadContent();
                GC.Collect();
            }

            MelradexGame.ContentLoadString = "UI";
            UI.LoadContent();
            GC.Collect();

            MelradexGame.ContentLoadString = "CAMERA";
            CameraRacing.Init();
            GC.Collect();

            if (RacingGame.IsThereActuallyRacing)
            {
                MelradexGame.ContentLoadString = "DRAFTING";
                Drafting.LoadContent();
                GC.Collect();
            }

            if (RacingGame.IsThereActuallyRacing)
            {
                MelradexGame.ContentLoadString = "SKIDMARKS";
                Skidmarks.LoadContent();
                GC.Collect();
            }

            if (RacingGame.IsThereActuallyRacing)
            {
                MelradexGame.ContentLoadString = "TOWER";
                CounterTower.LoadContent(toonEffect);
                GC.Collect();
            }

            if (RacingGame.IsThereActuallyRacing)
            {
                MelradexGame.ContentLoadString = "TACHOMETER";
                Tachometer.LoadContent(toonEffect);
                GC.Collect();
            }

            MelradexGame.ContentLoadString = "UPDATE THREADS";
            // UpdateThread receives CameraRacing.Update as a callback, so this stage has to follow
            // CameraRacing.Init.
            UpdateThread.LoadContent(CameraRacing.Update);
            GC.Collect();

            MelradexGame.ContentLoadString = "LOAD SAVED DATA";
            // Saved data is loaded only after the menus, the UI and progression have been set up.
            SaveLoad.Load();
            GC.Collect();

            MelradexGame.ContentLoadString = "MUSIC";
            CarAudio.LoadContent(GameSpecifics.Data.SongList);

            AvatarCrowd.LoadPlayerAvatars();

            if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                new Monster.AvatarCam(400, 400);

            // Runs one camera update with the callback obtained from UpdateThread, which is why
            // this comes after the UPDATE THREADS stage.
            MelradexGame.Instance.Camera.UpdateCustom(UpdateThread.CamUpdateCallback());

            // Racing games start a demo race here. The monster-truck game without racing instead
            // loads its logic and its menu level. Any other game does neither.
            if (RacingGame.IsThereActuallyRacing)
            {
                MelradexGame.ContentLoadString = "START RACE";
                RaceLogic.Instance.StartRaceDemo();
            }
            else if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
            {
                Monster.Logic.LoadContent();
                Monster.Level.Load(Monster.Level.MenuIndex);
            }

            CarIcons.PlayerIconMustBeRedrawn = true;

            GC.Collect();

            // Set last, after the final collect, so the flag turns true only once every stage
            // above has returned without throwing.
            MelradexGame.ContentLoadFinished = true;
        }
    }
}
