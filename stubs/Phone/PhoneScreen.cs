// Stand-in for the phone's screen: what the device would show (pages, dialogs, notifications, shares,
// opened addresses) is printed and kept in order, so a person or a test can read it.
using System;
using System.Collections.Generic;

namespace Stubs
{
    public static class PhoneScreen
    {
        public static readonly List<string> Shown = new List<string>();

        public static void Show(string what)
        {
            lock (Shown)
            {
                Shown.Add(what);
            }
            Console.WriteLine("[phone] " + what);
        }
    }
}
