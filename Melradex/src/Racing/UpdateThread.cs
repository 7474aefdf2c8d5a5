/*
 * Runs the per-frame world update on three dedicated threads when buffered update is enabled,
 * splitting cars by ID modulo 3 between them. A world thread, woken by WaitHandleUpdateWorldStart,
 * clears the collision-ready flag, raises the sub-thread flags and signals both sub-threads, then
 * updates its own cars. It spins until the sub-threads finish their cars, runs collisions (or only
 * builds their data when gameplay is paused), flushes display state, orders cars by camera
 * distance and computes matrices and audio. After their cars, the sub-threads wait for collision
 * data and then run bots, or drafting and race logic; the world thread waits for that before
 * clearing UpdateWorldWorking.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Melradex.Racing
{
    public class UpdateThread
    {
        /// <summary>
        /// Slots 0 and 1 belong to the sub-threads running UpdateCarsSub0 and UpdateCarsSub1, one
        /// wake-up event each.
        /// </summary>
        static AutoResetEvent[] WaitHandleSubThreads = new AutoResetEvent[2];
        /// <summary>
        /// Only the world thread raises these flags and each sub-thread clears only its own slot;
        /// the first pair covers the car pass, the second the later bot or drafting and race-logic
        /// pass.
        /// </summary>
        static bool[] subThreadWorking = new bool[2];
        static bool[] subThreadWorking_Task2 = new bool[2];
        /// <summary>
        /// UpdateWorldWorking is true from just after the sub-threads are signalled until both have
        /// finished their second task.
        /// </summary>
        public static AutoResetEvent WaitHandleUpdateWorldStart;
        public static bool UpdateWorldWorking;

        public static Camera3D.CameraUpdateDelegate CamUpdateCallback;

        Threading.ManagedThread computeThread;                                // To avoid garbage collecting...

        static bool previousFrameWasUpdateGameplay = false;

        /// <summary>
        /// Creates a managed thread with the given affinity and gives it a single task; the
        /// callbacks passed from LoadContent never return, so the thread is dedicated to them.
        /// </summary>
        public UpdateThread(int affinity, Threading.ThreadTaskDelegate callback)
        {
            computeThread = new Threading.ManagedThread(affinity);
            computeThread.AddTask(new Threading.ThreadTask(callback));
        }

        public static void LoadContent(Camera3D.CameraUpdateDelegate camUpdateCallback)
        {
            CamUpdateCallback = camUpdateCallback;

            // Without buffered update no thread or wait handle is created, and the static handles
            // stay null.
            if (GameSpecifics.Data.BufferedUpdate)
            {
                WaitHandleUpdateWorldStart = new AutoResetEvent(false);
                WaitHandleSubThreads[0] = new AutoResetEvent(false);
                WaitHandleSubThreads[1] = new AutoResetEvent(false);

                UpdateWorldWorking = false;

                CarsSortedByDistanceToCam = new List<CarWithDrawInfo>(Car.Items.Count);

                // Affinities 1, 4 and 3 go to the world thread and the two car sub-threads; the
                // objects are not stored here.
                new UpdateThread(1, new Threading.ThreadTaskDelegate(UpdateWorldCallback));
                new UpdateThread(4, new Threading.ThreadTaskDelegate(UpdateCarsSub0));
                new UpdateThread(3, new Threading.ThreadTaskDelegate(UpdateCarsSub1));
            }

            previousFrameWasUpdateGameplay = MelradexGame.UpdateGameplay;
        }

        private static void UpdateCarsSub0()
        {
            UpdateCarsSub(0, true);
        }
        private static void UpdateCarsSub1()
        {
            UpdateCarsSub(1, true);
        }
        /// <summary>
        /// With isThreaded true the loop never ends and each pass waits for its signal; with false
        /// the body runs exactly once and skips every wait.
        /// </summary>
        private static void UpdateCarsSub(int subThreadID, bool isThreaded)
        {
            bool runNotThreaded = true;

            while (isThreaded || runNotThreaded)
            {
                if (isThreaded) WaitHandleSubThreads[subThreadID].WaitOne();
                else runNotThreaded = false;

                MelradexGame.Debug_TimeRuler_BeginMark(3 + subThreadID, "U CARS " + (1 + subThreadID), Color.Red);

                foreach (Car c in Car.Items)
                {
                    // Remainder 0 stays on the world thread, 1 goes to sub-thread 0 and 2 to
                    // sub-thread 1; car 5 gives 5 % 3 = 2, so sub-thread 1 updates it.
                    if (c.ID % 3 == subThreadID + 1)
                    {
                        // Each owned car gets two Update calls per pass.
                        c.Update();
                        c.Update();
                    }
                }

                // Clearing this lets the world thread's first spin-wait pass once both sub-threads
                // are done, so collisions see fully updated cars.
                subThreadWorking[subThreadID] = false;

                MelradexGame.Debug_TimeRuler_EndMark(3 + subThreadID, "U CARS " + (1 + subThreadID));

                // The world thread cleared DataReady before signalling, so bots, drafting and race
                // logic wait until it becomes true again this frame.
                if (isThreaded) SpinWait.SpinUntil(() => CarCollisions.Instance.DataReady);


                switch (subThreadID)
                {
                    case 1:
                        if (MelradexGame.UpdateGameplay)
                        {
                            MelradexGame.Debug_TimeRuler_BeginMark(3 + subThreadID, "BOT", Color.Coral);
                            CarBot.UpdateAll();
                            MelradexGame.Debug_TimeRuler_EndMark(3 + subThreadID, "BOT");
                        }
                        break;
                    case 0:
                        MelradexGame.Debug_TimeRuler_BeginMark(3 + subThreadID, "DRAFT", Color.SlateBlue);
                        Drafting.Update();
                        MelradexGame.Debug_TimeRuler_EndMark(3 + subThreadID, "DRAFT");

                        MelradexGame.Debug_TimeRuler_BeginMark(3 + subThreadID, "RACE LOGIC", Color.White);
                        RaceLogic.Instance.Update();
                        MelradexGame.Debug_TimeRuler_EndMark(3 + subThreadID, "RACE LOGIC");
                        break;
                }

                // The world thread's final spin-wait waits for this flag from both sub-threads.
                subThreadWorking_Task2[subThreadID] = false;
            }
        }

        private static void UpdateWorldCallback()
        {
            UpdateWorldCallback_Threaded(true);
        }
        private static void UpdateWorldCallback_Threaded(bool isThreaded)
        {
            bool runNotThreaded = true;

            while (isThreaded || runNotThreaded)
            {
                if (isThreaded) WaitHandleUpdateWorldStart.WaitOne();
                else runNotThreaded = false;
                

                // Every flag is cleared or raised before the signals, so neither spin-wait can
                // pass on values left from the previous frame.
                CarCollisions.Instance.DataReady = false;

                subThreadWorking[0] = true;
                subThreadWorking[1] = true;
                subThreadWorking_Task2[0] = true;
                subThreadWorking_Task2[1] = true;
                WaitHandleSubThreads[0].Set();
                WaitHandleSubThreads[1].Set();

                UpdateWorldWorking = true;

                // -------------------
                // UPDATE GAMEPLAY STEP
                // -------------------

                // All Cars
                MelradexGame.Debug_TimeRuler_BeginMark(2, "U CARS 0", Color.Red);
                foreach (Car c in Car.Items)
                {
                    if (c.ID % 3 == 0)
                    {
                        c.Update();
                        c.Update();
                    }
                }
                MelradexGame.Debug_TimeRuler_EndMark(2, "U CARS 0");

                // Collisions, or the collision data alone, wait until both sub-threads have
                // finished their cars.
                if (isThreaded) SpinWait.SpinUntil(() => !subThreadWorking[0] && !subThreadWorking[1]);

                if (MelradexGame.UpdateGameplay)
                {
                    MelradexGame.Debug_TimeRuler_BeginMark(2, "COLLS", Color.Gold);
                    CarCollisions.Instance.Update();
                    MelradexGame.Debug_TimeRuler_EndMark(2, "COLLS");
                }
                else
                {
                    // When gameplay is paused, collisions are not applied but their data is still
                    // built.
                    CarCollisions.Instance.BuildData();
                }

                // -------------------
                // UPDATE
                // -------------------

                // flush state into display state for what update matrices needs
                MelradexGame.Debug_TimeRuler_BeginMark(2, "U MATRIX", Color.Fuchsia);
                foreach (Car c in Car.Items)
                    c.FlushStateIntoDisplayData();

                previousFrameWasUpdateGameplay = MelradexGame.UpdateGameplay;

                Car.DisplayData.CurrentUpdate.CamInfo = CamUpdateCallback();

                CarsSortedByDistanceToCam.Clear();
                foreach (Car c in Car.Items)
                {
                    float distance = 0f;

                    // During any special screen only the car with ID Car.PlayerCarIDs.X counts as
                    // visible, and its distance stays 0.
                    bool visible = RaceLogic.Instance.ShowingAnySpecialScreen ?
                        c.ID == Car.PlayerCarIDs.X :
                        c.IsVisibleByUpdateCamera(out distance);
                    int i;

                    // An invisible car goes to index 0; a visible one goes before the first entry
                    // whose distance is not smaller, e.g. visible cars at 30 then 10 give [10,
                    // 30].
                    for (i = 0; i < CarsSortedByDistanceToCam.Count && visible && CarsSortedByDistanceToCam[i].distance < distance; i++) ;
                    CarsSortedByDistanceToCam.Insert(i, new CarWithDrawInfo(c.ID, visible, distance));
                }

                Car.DisplayData.CurrentUpdate.StartFrame();

                int numberOfVisibleCars = 0;
                int numberOfAudibleCars = 0;

                for (int i = 0; i < CarsSortedByDistanceToCam.Count; i++)
                {
                    // Here slowDown means a slow frame was recorded less than 0.4998 s of draw
                    // time ago.
                    bool visible = CarsSortedByDistanceToCam[i].visible,
                        slowDown =
                            MelradexGame.LastTimeIWasRunningSlowly > 0d &&
                            MelradexGame.GameTimeDraw.TotalGameTime.TotalSeconds - MelradexGame.LastTimeIWasRunningSlowly < 0.4998;

                    // Reused as: more visible cars than the limit were already processed, the
                    // limit being 10 while gameplay runs outside the rolling start with a recent
                    // slow frame, else 15; with limit 10 the eleventh visible car sees 10 and is
                    // not slowed, the twelfth sees 11 and is.
                    slowDown = numberOfVisibleCars > ((MelradexGame.UpdateGameplay && !RaceLogic.Instance.RollingStart && slowDown) ? 10 : 15);

                    // The stored ID is used directly as an index into Car.Items.
                    Car c = Car.Items[CarsSortedByDistanceToCam[i].ID];

                    c.ComputeInstanceObjectsMatrices(visible, slowDown);

                    // The first CarAudio.MaxEngines entries in list order, visible or not, get
                    // slot indexes 0, 1, 2 and onward through the post-increment.
                    if (numberOfAudibleCars < CarAudio.MaxEngines)
                        c.UpdateAudio(numberOfAudibleCars++);

                    if (visible) numberOfVisibleCars++;
                }

                MelradexGame.Debug_TimeRuler_EndMark(2, "U MATRIX");
                // UpdateWorldWorking drops to false only after both sub-threads finished their
                // second task too.
                if (isThreaded) SpinWait.SpinUntil(() => !subThreadWorking_Task2[0] && !subThreadWorking_Task2[1]);
                UpdateWorldWorking = false;
            }
        }

        /// <summary>
        /// One entry of the per-frame ordering by camera distance, built fresh each frame in the
        /// sorted list.
        /// </summary>
        private struct CarWithDrawInfo
        {
            public int ID;
            public bool visible;
            public float distance;
            public CarWithDrawInfo(int carID, bool isVisible, float distanceToCam)
            {
                ID = carID;
                visible = isVisible;
                distance = distanceToCam;
            }
        }

        static List<CarWithDrawInfo> CarsSortedByDistanceToCam;
    }
}
