// Part of the stand-in for the Android platform: the base class of the app's generated Resource class.
namespace _Microsoft.Android.Resource.Designer
{
	public abstract class ResourceConstant
	{
	}
}
