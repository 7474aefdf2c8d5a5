using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Melradex
{
	/// <summary>
	/// One player's game pad, with the keyboard acting as that pad too. Until a pad is found,
	/// Update waits for A or Start to be released on any pad or the keyboard; that pad becomes the
	/// player's (the keyboard counts as player one) and the find-pad callback runs once. From then
	/// on each press and release of a button is reported to the button callback.
	/// </summary>
	public class InputV3
	{
		public delegate void EndFindPadCB(GameTime gameTime);
		public delegate void ButtonActionCB(GameTime gameTime, Buttons b, Utils.Input.PressOrRelease pressOrRelease);

		static readonly Buttons[] buttonsReported =
		{
			Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back,
			Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftStick, Buttons.RightStick,
		};

		static readonly Buttons[] dPadButtons = { Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };

		/// <summary>
		/// Keys standing for the pad's buttons. Up and W also press the right trigger (throttle),
		/// Down and S the left one (brake).
		/// </summary>
		static readonly (Keys key, Buttons button)[] keyButtons =
		{
			(Keys.Enter, Buttons.A), (Keys.Space, Buttons.A),
			(Keys.Escape, Buttons.B), (Keys.Back, Buttons.B),
			(Keys.X, Buttons.X), (Keys.Y, Buttons.Y),
			(Keys.P, Buttons.Start), (Keys.Tab, Buttons.Back),
			(Keys.Q, Buttons.LeftShoulder), (Keys.E, Buttons.RightShoulder),
			(Keys.LeftShift, Buttons.LeftStick), (Keys.RightShift, Buttons.RightStick),
			(Keys.Up, Buttons.DPadUp), (Keys.Down, Buttons.DPadDown),
			(Keys.Left, Buttons.DPadLeft), (Keys.Right, Buttons.DPadRight),
		};

		readonly EndFindPadCB endFindPadCB;
		readonly ButtonActionCB buttonActionCB;

		// While no pad is found: the last state of pads one to four, then of the keyboard.
		readonly GamePadState[] findStates = new GamePadState[5];
		GamePadState current, previous;
		bool padSeenConnected;

		public InputV3(EndFindPadCB endFindPadCB, ButtonActionCB buttonActionCB)
		{
			this.endFindPadCB = endFindPadCB;
			this.buttonActionCB = buttonActionCB;
			DPad = StickLeft = StickRight = Triggers = Vector2.Zero;
			MelradexGame.Input = this;
		}

		public bool PadIndexFound { get; private set; }
		public PlayerIndex PlayerIndex { get; private set; }

		/// <summary>
		/// True while the player's pad, once seen connected, is unplugged.
		/// </summary>
		public bool SinglePadDisconnected { get; private set; }

		public static Vector2 StickLeft { get; private set; }
		public static Vector2 StickRight { get; private set; }

		/// <summary>
		/// X is the left trigger, Y the right one.
		/// </summary>
		public static Vector2 Triggers { get; private set; }

		/// <summary>
		/// -1, 0 or 1 per axis; up is +Y, as on the sticks.
		/// </summary>
		public static Vector2 DPad { get; private set; }

		public bool isPressedV3(Buttons b)
		{
			return current.IsButtonDown(b);
		}

		public bool justReleasedV3(Buttons b)
		{
			return previous.IsButtonDown(b) && current.IsButtonUp(b);
		}

		/// <summary>
		/// Per axis, the value farther from 0.
		/// </summary>
		public static Vector2 MergeSticks(Vector2 a, Vector2 b)
		{
			return new Vector2(Math.Abs(a.X) >= Math.Abs(b.X) ? a.X : b.X, Math.Abs(a.Y) >= Math.Abs(b.Y) ? a.Y : b.Y);
		}

		/// <summary>
		/// The keyboard read as a pad: Enter/Space A, Escape/Backspace B, X X, Y Y, P Start, Tab Back,
		/// Q/E the shoulders, Left/Right Shift the stick clicks, arrows the d-pad, WASD the left stick,
		/// IJKL the right stick, Up/W the right trigger and Down/S the left trigger.
		/// </summary>
		public static GamePadState FromKeyboard(KeyboardState keyboard)
		{
			Buttons buttons = 0;
			foreach (var (key, button) in keyButtons)
			{
				if (keyboard.IsKeyDown(key))
					buttons |= button;
			}
			Vector2 left = KeysAxis(keyboard, Keys.A, Keys.D, Keys.S, Keys.W);
			Vector2 right = KeysAxis(keyboard, Keys.J, Keys.L, Keys.K, Keys.I);
			float leftTrigger = keyboard.IsKeyDown(Keys.Down) || keyboard.IsKeyDown(Keys.S) ? 1 : 0;
			float rightTrigger = keyboard.IsKeyDown(Keys.Up) || keyboard.IsKeyDown(Keys.W) ? 1 : 0;
			return new GamePadState(left, right, leftTrigger, rightTrigger, buttons);
		}

		static Vector2 KeysAxis(KeyboardState keyboard, Keys left, Keys right, Keys down, Keys up)
		{
			return new Vector2(
				(keyboard.IsKeyDown(right) ? 1 : 0) - (keyboard.IsKeyDown(left) ? 1 : 0),
				(keyboard.IsKeyDown(up) ? 1 : 0) - (keyboard.IsKeyDown(down) ? 1 : 0));
		}

		static GamePadState Merge(GamePadState pad, GamePadState keys)
		{
			Buttons buttons = 0;
			foreach (Buttons b in buttonsReported)
			{
				if (pad.IsButtonDown(b) || keys.IsButtonDown(b))
					buttons |= b;
			}
			foreach (Buttons b in dPadButtons)
			{
				if (pad.IsButtonDown(b) || keys.IsButtonDown(b))
					buttons |= b;
			}
			return new GamePadState(
				MergeSticks(pad.ThumbSticks.Left, keys.ThumbSticks.Left),
				MergeSticks(pad.ThumbSticks.Right, keys.ThumbSticks.Right),
				Math.Max(pad.Triggers.Left, keys.Triggers.Left),
				Math.Max(pad.Triggers.Right, keys.Triggers.Right),
				buttons);
		}

		static bool StartOrAReleased(GamePadState before, GamePadState now)
		{
			return (before.IsButtonDown(Buttons.A) && now.IsButtonUp(Buttons.A))
				|| (before.IsButtonDown(Buttons.Start) && now.IsButtonUp(Buttons.Start));
		}

		public virtual void Update(GameTime gameTime)
		{
			GamePadState keys = FromKeyboard(Keyboard.GetState());

			if (!PadIndexFound)
			{
				FindPad(keys);
				if (PadIndexFound)
					endFindPadCB(gameTime);
				return;
			}

			GamePadState pad = GamePad.GetState(PlayerIndex);
			padSeenConnected |= pad.IsConnected;
			SinglePadDisconnected = padSeenConnected && !pad.IsConnected;

			previous = current;
			current = Merge(pad, keys);

			StickLeft = current.ThumbSticks.Left;
			StickRight = current.ThumbSticks.Right;
			Triggers = new Vector2(current.Triggers.Left, current.Triggers.Right);
			DPad = new Vector2(
				(current.IsButtonDown(Buttons.DPadRight) ? 1 : 0) - (current.IsButtonDown(Buttons.DPadLeft) ? 1 : 0),
				(current.IsButtonDown(Buttons.DPadUp) ? 1 : 0) - (current.IsButtonDown(Buttons.DPadDown) ? 1 : 0));

			foreach (Buttons b in buttonsReported)
			{
				if (current.IsButtonDown(b) && previous.IsButtonUp(b))
					buttonActionCB(gameTime, b, Utils.Input.PressOrRelease.Pressed);
				else if (current.IsButtonUp(b) && previous.IsButtonDown(b))
					buttonActionCB(gameTime, b, Utils.Input.PressOrRelease.Release);
			}
		}

		/// <summary>
		/// The release (not the press) picks the pad, so the button that found it reaches no menu.
		/// </summary>
		void FindPad(GamePadState keys)
		{
			for (int i = 0; i < findStates.Length; i++)
			{
				GamePadState now = i < 4 ? GamePad.GetState((PlayerIndex)i) : keys;
				if (!PadIndexFound && StartOrAReleased(findStates[i], now))
				{
					PadIndexFound = true;
					PlayerIndex = i < 4 ? (PlayerIndex)i : PlayerIndex.One;
				}
				findStates[i] = now;
			}
		}
	}
}
