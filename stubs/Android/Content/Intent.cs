// Part of the stand-in for the Android platform (Mono.Android): Android.Content.Intent. An intent naming an
// activity class starts it on the launcher; an action intent (view, send, dial) finds no activity here, and a
// chooser shows that no app can perform it.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	public class Intent : Java.Lang.Object
	{
		internal const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		internal const string ExtraTitle = "android.intent.extra.TITLE";

		readonly Dictionary<string, object> extras = new Dictionary<string, object>();
		Android.Net.Uri data;
		string type;

		public Intent(Context packageContext, Type type)
		{
			// The package context is ignored; only the activity class is kept.
			ComponentType = type;
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			data = uri;
		}

		public string Action { get; private set; }

		internal Type ComponentType { get; private set; }

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.extras["android.intent.extra.INTENT"] = target;
			chooser.extras[ExtraTitle] = title;
			return chooser;
		}

		public Intent PutExtra(string name, string value)
		{
			extras[name] = value;
			return this;
		}

		internal string GetStringExtra(string name)
		{
			object value;
			return extras.TryGetValue(name, out value) ? value as string : null;
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			object value;
			return extras.TryGetValue(name, out value) && value is int ? (int)value : defaultValue;
		}

		public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value)
		{
			extras[name] = value;
			return this;
		}

		public Intent SetData(Android.Net.Uri data)
		{
			// Keeps any type set before; Android's SetData clears the type.
			this.data = data;
			return this;
		}

		public Intent SetDataAndType(Android.Net.Uri data, string type)
		{
			this.data = data;
			this.type = type;
			return this;
		}

		public Intent SetType(string type)
		{
			// Keeps any data set before; Android's SetType clears the data.
			this.type = type;
			return this;
		}

		public override string ToString()
		{
			return "Intent { act=" + Action + (data != null ? " dat=" + data : "") + (type != null ? " typ=" + type : "") + " }";
		}
	}
}
