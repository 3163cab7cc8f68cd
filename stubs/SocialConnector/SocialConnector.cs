// Stand-in for the SocialConnector plug-in (the phone's native share sheet is not available here): prints what would be shared.
using System;

namespace SocialConnector
{
    public static class SocialConnector
    {
        public static void Share(string text, string url, string imagePath)
        {
            Console.WriteLine("[share] text: " + text);
            Console.WriteLine("[share] url: " + url);
            Console.WriteLine("[share] image: " + imagePath);
        }
    }
}
