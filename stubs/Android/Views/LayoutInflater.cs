// Part of the stand-in for the Android platform (Mono.Android): Android.Views.LayoutInflater. It finds the
// layout's name from the app's Resource.Layout ids, reads Resources/layout/<name>.xml and builds its views.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		readonly Context context;

		LayoutInflater(Context context)
		{
			this.context = context;
		}

		public View Inflate(int resource, ViewGroup root)
		{
			string name = ResourceName("Layout", resource);
			if (name == null)
				throw new InvalidOperationException("Resource ID #0x" + resource.ToString("x") + " is not a layout");
			string file = FindLayoutFile(name);
			if (file == null)
				throw new FileNotFoundException("Layout file " + name + ".xml not found", name + ".xml");
			View view = Create(XDocument.Load(file).Root);
			if (root != null)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		View Create(XElement element)
		{
			Type type = FindViewType(element.Name.LocalName);
			if (type == null)
				throw new InvalidOperationException("Binary XML: error inflating class " + element.Name.LocalName);
			var view = (View)Activator.CreateInstance(type, context);
			int width = ParseSize((string)element.Attribute(AndroidNs + "layout_width"));
			int height = ParseSize((string)element.Attribute(AndroidNs + "layout_height"));
			view.LayoutParameters = new ViewGroup.LayoutParams(width, height);
			foreach (XAttribute attribute in element.Attributes().Where(a => a.Name.Namespace == AndroidNs))
				Apply(view, attribute.Name.LocalName, attribute.Value);
			var group = view as ViewGroup;
			if (group != null)
				foreach (XElement child in element.Elements())
				{
					View childView = Create(child);
					// Only a LinearLayout parent gets its own params type, and weight and gravity
					// are not read; Android asks every parent to build the child's params from its
					// attributes.
					if (group is Widget.LinearLayout)
						childView.LayoutParameters = new Widget.LinearLayout.LayoutParams(childView.LayoutParameters.Width, childView.LayoutParameters.Height);
					group.AddView(childView);
				}
			return view;
		}

		static void Apply(View view, string name, string value)
		{
			var text = view as Widget.TextView;
			// Only these attributes are read. Others, such as padding, background, margins,
			// layout_weight or layout_gravity, are dropped silently, while Android applies them.
			switch (name)
			{
				case "id":
					view.Id = ResourceId("Id", value.Substring(value.IndexOf('/') + 1));
					break;
				case "orientation":
					var linear = view as Widget.LinearLayout;
					if (linear != null)
						linear.Orientation = value == "vertical" ? Widget.Orientation.Vertical : Widget.Orientation.Horizontal;
					break;
				case "text":
					// The value is set as written, so a reference such as @string/name shows that
					// text itself, where Android puts in the string resource.
					if (text != null)
						text.Text = value;
					break;
				case "hint":
					var edit = view as Widget.EditText;
					if (edit != null)
						edit.Hint = value;
					break;
				case "textSize":
					if (text != null)
						text.TextSize = ParseSize(value);
					break;
				case "inputType":
					if (text != null)
						text.InputType = ParseInputType(value);
					break;
				case "singleLine":
					if (text != null)
						text.SetSingleLine(value == "true");
					break;
				case "gravity":
					if (text != null)
						text.Gravity = ParseGravity(value);
					break;
			}
		}

		static int ParseSize(string value)
		{
			switch (value)
			{
				case null:
				case "wrap_content":
					return ViewGroup.LayoutParams.WrapContent;
				case "match_parent":
				case "fill_parent":
					return ViewGroup.LayoutParams.MatchParent;
				default:
					// Units are dropped and the number rounded: 16dp, 16sp and 16px all give 16,
					// where Android scales dp and sp by the screen density. textSize also goes
					// through here, so 14.5sp becomes 14, because Math.Round rounds to even.
					string number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
					return (int)Math.Round(double.Parse(number, System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		static Text.InputTypes ParseInputType(string value)
		{
			Text.InputTypes type = 0;
			foreach (string part in value.Split('|'))
				switch (part.Trim())
				{
					case "text": type |= Text.InputTypes.ClassText; break;
					case "textPassword": type |= Text.InputTypes.ClassText | Text.InputTypes.TextVariationPassword; break;
					case "textEmailAddress": type |= Text.InputTypes.ClassText | Text.InputTypes.TextVariationEmailAddress; break;
					case "textCapCharacters": type |= Text.InputTypes.ClassText | Text.InputTypes.TextFlagCapCharacters; break;
					case "textMultiLine": type |= Text.InputTypes.ClassText | Text.InputTypes.TextFlagMultiLine; break;
					case "number": type |= Text.InputTypes.ClassNumber; break;
					case "numberDecimal": type |= Text.InputTypes.ClassNumber | Text.InputTypes.NumberFlagDecimal; break;
					case "phone": type |= Text.InputTypes.ClassPhone; break;
				}
			return type;
		}

		static GravityFlags ParseGravity(string value)
		{
			GravityFlags gravity = 0;
			foreach (string part in value.Split('|'))
				switch (part.Trim())
				{
					case "center": gravity |= GravityFlags.Center; break;
					case "center_horizontal": gravity |= GravityFlags.CenterHorizontal; break;
					case "center_vertical": gravity |= GravityFlags.CenterVertical; break;
					// start and end fold into Left and Right; Android keeps them as relative flags
					// that it resolves by layout direction.
					case "left": case "start": gravity |= GravityFlags.Left; break;
					case "right": case "end": gravity |= GravityFlags.Right; break;
					case "top": gravity |= GravityFlags.Top; break;
					case "bottom": gravity |= GravityFlags.Bottom; break;
				}
			return gravity;
		}

		static Type FindViewType(string name)
		{
			Assembly android = typeof(View).Assembly;
			if (name.IndexOf('.') < 0)
				return android.GetType("Android.Widget." + name) ?? android.GetType("Android.Views." + name);
			return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
		}

		/// <summary>The nested class of the app's Resource class (the one deriving from ResourceConstant) holding
		/// the ids of the given kind: Layout, Id, Drawable.</summary>
		internal static Type ResourceClass(string kind)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly == typeof(View).Assembly || assembly.IsDynamic)
					continue;
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				Type resource = types.FirstOrDefault(t => t.IsSubclassOf(typeof(_Microsoft.Android.Resource.Designer.ResourceConstant)));
				if (resource != null)
					return resource.GetNestedType(kind, BindingFlags.Public | BindingFlags.NonPublic);
			}
			return null;
		}

		internal static string ResourceName(string kind, int id)
		{
			Type type = ResourceClass(kind);
			if (type == null)
				return null;
			FieldInfo field = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
				.FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
			return field != null ? field.Name : null;
		}

		static int ResourceId(string kind, string name)
		{
			Type type = ResourceClass(kind);
			FieldInfo field = type != null ? type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static) : null;
			return field != null ? (int)field.GetValue(null) : 0;
		}

		/// <summary>Looks for Resources/layout/name.xml beside the app assembly, or in the app's source folder
		/// (005_GarvelixPelroZo) above it.</summary>
		static string FindLayoutFile(string name)
		{
			Type resource = ResourceClass("Layout");
			string start = resource != null ? Path.GetDirectoryName(resource.Assembly.Location) : AppDomain.CurrentDomain.BaseDirectory;
			for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				foreach (string candidate in new[] { Path.Combine(dir.FullName, "Resources", "layout", name + ".xml"),
					Path.Combine(dir.FullName, "005_GarvelixPelroZo", "Resources", "layout", name + ".xml") })
					if (File.Exists(candidate))
						return candidate;
			}
			return null;
		}
	}
}
