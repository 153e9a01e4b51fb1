// Part of the stand-in for the Android platform (Mono.Android): Android.Views.MotionEvent and KeyEvent,
// the touch and key events the launcher makes from the mouse and the keyboard.
using System;

namespace Android.Views
{
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		Pointer2Down = 261,
		Pointer2Up = 262,
	}

	public sealed class MotionEvent : Java.Lang.Object
	{
		readonly float x, y;

		internal MotionEvent(MotionEventActions action, float x, float y, float rawX, float rawY, long eventTime)
		{
			Action = action;
			this.x = x;
			this.y = y;
			RawX = rawX;
			RawY = rawY;
			EventTime = eventTime;
		}

		public MotionEventActions Action { get; private set; }
		public float RawX { get; private set; }
		public float RawY { get; private set; }
		internal long EventTime { get; private set; }

		public float GetX()
		{
			return x;
		}

		public float GetY()
		{
			return y;
		}

		/// <summary>The mouse is the one pointer there is: every pointer index reads it.</summary>
		public float GetX(int pointerIndex)
		{
			return x;
		}

		public float GetY(int pointerIndex)
		{
			return y;
		}

		internal MotionEvent Offset(float dx, float dy)
		{
			return new MotionEvent(Action, x + dx, y + dy, RawX, RawY, EventTime);
		}

		internal MotionEvent WithAction(MotionEventActions action)
		{
			return new MotionEvent(action, x, y, RawX, RawY, EventTime);
		}
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1,
	}

	public enum Keycode
	{
		Unknown = 0,
		Back = 4,
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; private set; }
		public Keycode KeyCode { get; private set; }
	}
}
