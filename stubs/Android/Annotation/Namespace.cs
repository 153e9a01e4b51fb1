// Part of the stand-in for the Android platform (Mono.Android): the app imports Android.Annotation but uses
// nothing from it, so the stand-in gives the namespace only this hidden placeholder.
namespace Android.Annotation
{
	static class NamespacePlaceholder
	{
	}
}
