/*
 * Loads the game's settings from a fixed file in the user's local application data folder,
 * optionally prefixed by a name, creating the folder if it is absent.
 */
using System;
using Core.Extensions;
using System.IO;

namespace hfLogic
{
    /// <summary>
    /// Accessor for the Hand and Foot settings file.
    /// Delegates to Core.Settings.Load.
    /// </summary>
    public static class HandAndFootSettings
    {
        public static Core.Settings Load(string? prename = null)
        {
            // The directory is passed through EnsureEnding('\\') so the file name can be joined
            // with plain concatenation.
            string dir = get_full_path().EnsureEnding('\\');
            string name = "Hand and foot settings.cfg";
            if (prename.IsNotNullOrEmpty())
            {
                // A prename of "Test" gives "Test Hand and foot settings.cfg"; null or empty keeps
                // the plain name.
                name = prename + " " + name;
            }
            return Core.Settings.Load(dir + name);
        }

        private static string get_full_path()
        {
            string appData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "OBTENEX HandAndFoot");
            // CreateDirectory does nothing when the folder already exists, so this is repeated on
            // every load.
            Directory.CreateDirectory(appData);
            return appData;
        }
    }
}
