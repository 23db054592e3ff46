/*
 * Keeps a string-keyed dictionary of settings values and saves it with BinaryFormatter to
 * settings.bin in a writable data directory. The constructor picks that directory and loads any
 * stored entries. It tries the user's Personal folder first, then a Logs folder under the current
 * directory, probing each with HasWriteAccess. Callers read and change entries through Values and
 * call Save to write the whole dictionary back. When neither directory is writable, the path stays
 * null, nothing is loaded and Save does nothing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;

namespace DORRATRO.Code
{
    /// <summary>
    /// Wraps the application settings.  The settings are persisted to settings.bin in the data directory.
    /// </summary>
    public class SettingsWrapper
    {
        private string m_targetDirectory;
        /// <summary>
        /// Initialised at declaration so Values can be used even when the constructor returns early
        /// without a data directory.
        /// </summary>
        private Dictionary<string, object> m_values = new Dictionary<string, object>();

        public SettingsWrapper()
        {
            string targetDirectory = string.Empty;
            try
            {
                targetDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "DORRATRO";
                if (!HasWriteAccess(targetDirectory))
                    targetDirectory = string.Empty;
            }
            catch (Exception e) { Console.WriteLine("Failed to create directory: " + e); targetDirectory = string.Empty; }

            // Reached when the Personal path was not writable or threw. The fallback is based on
            // the process's current directory, so its location depends on where the program was
            // started.
            if (string.IsNullOrEmpty(targetDirectory))
            {
                try
                {
                    targetDirectory = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + "Logs";
                    if (!HasWriteAccess(targetDirectory))
                        targetDirectory = string.Empty;
                }
                catch (Exception e) { Console.WriteLine("Failed to create directory: " + e); targetDirectory = string.Empty; }
            }

            // When both candidates fail, the constructor returns here with m_targetDirectory still
            // null, which Save checks.
            if (string.IsNullOrEmpty(targetDirectory) || !HasWriteAccess(targetDirectory))
            {
                Console.Error.WriteLine("Failed to create data directory");
                return;
            }

            // Stored with a trailing separator so file names can be appended directly.
            m_targetDirectory = targetDirectory + Path.DirectorySeparatorChar;
            try
            {
                // OpenOrCreate makes an empty settings.bin on the first run, and the length check
                // below then skips deserialising it.
                using (var fStream = File.Open(m_targetDirectory + "settings.bin", FileMode.OpenOrCreate, FileAccess.ReadWrite)) 
                {
                    if(fStream.Length > 0)
                    {
                        var formatter = new BinaryFormatter();
                        var stored = (Dictionary<string, object>)(formatter.Deserialize(fStream));
                        // Stored entries are copied into the existing dictionary, so a stored key
                        // overwrites any value already there. A corrupt file or a failed cast
                        // throws before this loop, leaving the dictionary unchanged.
                        foreach (var kvp in stored)
                        {
                            m_values[kvp.Key] = kvp.Value;
                        }
                    }
                }


            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error loading data: " + e);
            }
        }

        public IDictionary<string, object> Values { get { return m_values; } }

        public void Save()
        {
            if (string.IsNullOrEmpty(m_targetDirectory))
                return;

            try
            {
                using (var fStream = File.Open(m_targetDirectory + "settings.bin", FileMode.OpenOrCreate, FileAccess.ReadWrite)) 
                {
                    var formatter = new BinaryFormatter();
                    // The whole dictionary is written in one call, so every value placed in Values
                    // must be serializable by BinaryFormatter; otherwise the save fails and is
                    // only logged.
                    formatter.Serialize(fStream, m_values);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error loading data: " + e);
            }
        }

        /// <summary>
        /// Creates the directory if needed, then creates and deletes an empty probe file. It
        /// returns true only when the file existed after creation and was deleted without error;
        /// any exception gives false.
        /// </summary>
        public static bool HasWriteAccess(string directory)
        {
            bool hasAccess = false;

            var dummyFile = directory + ".dummy.tmp";

            try
            {
                Directory.CreateDirectory(directory);
                using (var f = File.Create(dummyFile)) { }

                if (File.Exists(dummyFile))
                {
                    File.Delete(dummyFile);
                    return true;
                }
            }
            catch
            {
            }

            return hasAccess;
        }
    }
}
