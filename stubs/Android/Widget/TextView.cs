// Part of the stand-in for the Android platform (Mono.Android): Android.Widget.TextView and EditText. They
// hold their text and its look, measure it, and draw it (wrapped to the width unless single-line).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
	public class TextView : View
	{
		public interface IOnEditorActionListener
		{
			bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e);
		}

		string text = "";
		Color textColor = Color.Black;
		Color shadowColor;
		float shadowRadius, shadowDx, shadowDy;
		bool singleLine;

		public TextView(Context context) : base(context)
		{
			// Assigning the TextSize property, as here, asks for no new layout or drawing in this
			// stub, while Android's setter remeasures and redraws the view.
			TextSize = 14;
			Gravity = GravityFlags.Top | GravityFlags.Left;
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public string Text
		{
			get { return text; }
			set
			{
				string old = text;
				text = value ?? "";
				if (old == text)
					return;
				var sequence = new CharSequence(text);
				OnTextChanged(sequence, 0, old.Length, text.Length);
				if (TextChanged != null)
					TextChanged(this, new TextChangedEventArgs(sequence, 0, old.Length, text.Length));
				RequestLayout();
				Invalidate();
			}
		}

		/// <summary>The text size in pixels.</summary>
		public float TextSize { get; set; }
		public Typeface Typeface { get; set; }
		/// <summary>
		/// These setters only store the value and ask for no new layout or drawing, unlike
		/// Android's.
		/// </summary>
		public GravityFlags Gravity { get; set; }
		public TextAlignment TextAlignment { get; set; }
		public InputTypes InputType { get; set; }
		internal Color TextColor { get { return textColor; } }

		protected virtual void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter)
		{
		}

		public void SetTextColor(Color color)
		{
			textColor = color;
			Invalidate();
		}

		/// <summary>Sets the size in the given unit; the launcher's screen has one pixel to a dip or sp.</summary>
		public void SetTextSize(ComplexUnitType unit, float size)
		{
			TextSize = size;
			RequestLayout();
			Invalidate();
		}

		public void SetShadowLayer(float radius, float dx, float dy, Color color)
		{
			shadowRadius = radius;
			shadowDx = dx;
			shadowDy = dy;
			shadowColor = color;
			Invalidate();
		}

		public void SetSingleLine(bool singleLine)
		{
			this.singleLine = singleLine;
			RequestLayout();
		}

		/// <summary>The text as shown: a password shows as dots.</summary>
		internal virtual string DisplayText
		{
			get
			{
				if ((InputType & InputTypes.TextVariationPassword) == InputTypes.TextVariationPassword && (InputType & (InputTypes)15) == InputTypes.ClassText)
					return new string('\u2022', text.Length);
				return text;
			}
		}

		internal Paint CreatePaint()
		{
			var paint = new Paint(PaintFlags.AntiAlias) { Color = textColor, TextSize = TextSize };
			paint.SetTypeface(Typeface);
			if (shadowRadius > 0)
				paint.SetShadowLayer(shadowRadius, shadowDx, shadowDy, shadowColor);
			return paint;
		}

		List<string> Lines(Paint paint, string shown, int maxWidth)
		{
			var lines = new List<string>();
			foreach (string paragraph in shown.Replace("\r\n", "\n").Split('\n'))
			{
				// A single-line view keeps only the first paragraph in this stub, while Android
				// shows the whole text on one line with its newlines turned into spaces.
				if (singleLine || maxWidth <= 0)
				{
					lines.Add(paragraph);
					if (singleLine)
						break;
					continue;
				}
				string line = "";
				// Lines break only at spaces, so a word wider than the room stays whole on its
				// line; Android's layout breaks such a word.
				foreach (string word in paragraph.Split(' '))
				{
					string candidate = line.Length == 0 ? word : line + " " + word;
					if (line.Length > 0 && paint.MeasureText(candidate) > maxWidth)
					{
						lines.Add(line);
						line = word;
					}
					else
						line = candidate;
				}
				lines.Add(line);
			}
			return lines;
		}

		float LineHeight(Paint paint)
		{
			// Lines are 1.2 times the text size apart, rounded up, while Android takes the line
			// spacing from the font's metrics.
			return (float)System.Math.Ceiling(paint.TextSize * 1.2f);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			using (Paint paint = CreatePaint())
			{
				int padH = PaddingLeft + PaddingRight, padV = PaddingTop + PaddingBottom;
				int maxWidth = MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Unspecified ? 0 : MeasureSpec.GetSize(widthMeasureSpec) - padH;
				string shown = DisplayText.Length > 0 ? DisplayText : (HintText ?? "");
				List<string> lines = Lines(paint, shown, maxWidth);
				float width = 0;
				foreach (string line in lines)
					width = System.Math.Max(width, paint.MeasureText(line));
				int w = (int)System.Math.Ceiling(width) + padH + ExtraWidth;
				int h = (int)(LineHeight(paint) * System.Math.Max(1, lines.Count)) + padV;
				SetMeasuredDimension(ResolveSize(System.Math.Max(w, MinimumWidth), widthMeasureSpec), ResolveSize(System.Math.Max(h, MinimumHeight), heightMeasureSpec));
			}
		}

		/// <summary>Room a subclass keeps beside the text (a check box's box).</summary>
		internal virtual int ExtraWidth { get { return 0; } }

		internal virtual string HintText { get { return null; } }

		protected override void OnDraw(Canvas canvas)
		{
			string shown = DisplayText;
			bool hint = shown.Length == 0 && HintText != null;
			if (hint)
				shown = HintText;
			if (shown.Length == 0)
				return;
			using (Paint paint = CreatePaint())
			{
				if (hint)
					paint.Color = Color.Gray;
				int left = PaddingLeft + ExtraWidth, right = Width - PaddingRight;
				List<string> lines = Lines(paint, shown, right - left);
				float lineHeight = LineHeight(paint);
				float textHeight = lineHeight * lines.Count;
				GravityFlags vertical = Gravity & (GravityFlags)0x70;
				float y = vertical == GravityFlags.Bottom ? Height - PaddingBottom - textHeight
					: vertical == GravityFlags.CenterVertical ? PaddingTop + (Height - PaddingTop - PaddingBottom - textHeight) / 2
					: PaddingTop;
				GravityFlags horizontal = Gravity & (GravityFlags)0x07;
				bool center = TextAlignment == TextAlignment.Center || horizontal == GravityFlags.CenterHorizontal;
				bool alignRight = !center && horizontal == GravityFlags.Right;
				paint.TextAlign = center ? Paint.Align.Center : alignRight ? Paint.Align.Right : Paint.Align.Left;
				float x = center ? (left + right) / 2f : alignRight ? right : left;
				float ascent = paint.TextSize;
				foreach (string line in lines)
				{
					canvas.DrawText(line, x, y + ascent, paint);
					y += lineHeight;
				}
			}
		}
	}

	public class EditText : TextView
	{
		IInputFilter[] filters = new IInputFilter[0];
		IOnEditorActionListener editorActionListener;

		public EditText(Context context) : base(context)
		{
			Focusable = true;
			FocusableInTouchMode = true;
			Clickable = true;
			SetPadding(8, 8, 8, 8);
			SetBackgroundColor(Color.White);
		}

		public string Hint { get; set; }
		public ImeAction ImeOptions { get; set; }

		internal override string HintText { get { return Hint; } }

		public IInputFilter[] GetFilters()
		{
			return filters;
		}

		public void SetFilters(IInputFilter[] filters)
		{
			this.filters = filters ?? new IInputFilter[0];
		}

		public void SelectAll()
		{
			// This is only a flag: the next typed key replaces the whole text, but no highlight is
			// drawn, while Android shows the selection.
			selectAll = true;
			Invalidate();
		}

		bool selectAll;

		public void SetOnEditorActionListener(IOnEditorActionListener l)
		{
			editorActionListener = l;
		}

		/// <summary>A key typed on the launcher: Enter is the editor action, Backspace deletes, else the
		/// character goes in at the end (or in place of the whole text when it is all selected).</summary>
		internal override void OnCharTyped(char c)
		{
			if (!Enabled)
				return;
			string current = selectAll ? "" : Text;
			selectAll = false;
			if (c == '\r' || c == '\n')
			{
				if ((InputType & InputTypes.TextFlagMultiLine) != 0)
					Insert(current, "\n");
				else if (editorActionListener != null)
					editorActionListener.OnEditorAction(this, ImeOptions == ImeAction.Unspecified ? ImeAction.Done : ImeOptions, null);
				return;
			}
			if (c == '\b')
			{
				if (current.Length > 0)
					Text = current.Substring(0, current.Length - 1);
				else
					Text = current;
				return;
			}
			if (char.IsControl(c))
				return;
			string typed = c.ToString();
			if ((InputType & InputTypes.TextFlagCapCharacters) != 0)
				typed = typed.ToUpperInvariant();
			Insert(current, typed);
		}

		void Insert(string current, string typed)
		{
			foreach (IInputFilter filter in filters)
			{
				string replaced = filter.Filter(typed, 0, typed.Length, current, current.Length, current.Length);
				if (replaced != null)
					typed = replaced;
			}
			Text = current + typed;
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			using (var paint = new Paint { Color = HasFocus ? Color.Argb(255, 0, 122, 255) : Color.Gray, StrokeWidth = HasFocus ? 2 : 1 })
				canvas.DrawLine(PaddingLeft / 2f, Height - 3, Width - PaddingRight / 2f, Height - 3, paint);
		}
	}
}
