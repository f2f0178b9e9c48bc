// Stand-in for the C# bindings of the streaming media framework (namespace Gst), which no package
// registry here serves. Decoding video is a device's work: no media framework is bound here, so
// there is nothing to start, and the video plugin's VideoControl says that no decoder is available.
namespace Gst
{
    public static class Application
    {
        public static void Init()
        {
        }
    }
}
