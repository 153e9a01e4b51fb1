#pragma warning disable 1591

namespace Garvelix.PelroZo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
        
        public Resource() {
        }
        
        // Resources/drawable/<name>.png and Resources/layout/<name>.xml; the stand-in's LayoutInflater finds a layout's name here by its id.
        public partial class Drawable {
            public const int ListCell = 0x7F020000;
            public const int fix = 0x7F020001;
            public const int floatingorb = 0x7F020002;
            public const int georefButton = 0x7F020003;
            public const int spinning_orb_48 = 0x7F020004;
            public const int zoom = 0x7F020005;
        }
        
        public partial class Id {
            public const int dialogLogin = 0x7F030000;
            public const int textPassword = 0x7F030001;
        }
        
        public partial class Layout {
            public const int ICurrentLocationHeader = 0x7F040000;
            public const int TableRowEditText = 0x7F040001;
            public const int dialog_login = 0x7F040002;
            public const int searchtextview = 0x7F040003;
        }
    }
}
