using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace LorleLia
{
    /// <summary>
    /// Keeps the public fields of the component deriving from it across sessions, in a file
    /// under Application.persistentDataPath: read back at Awake, written on pause and on quit.
    /// </summary>
    public class AutosaveComponent : MonoBehaviour
    {
        string path => Path.Combine(Application.persistentDataPath, GetType().Name + ".txt");

        FieldInfo[] fields => GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
            .Where(f => f.DeclaringType.IsSubclassOf(typeof(AutosaveComponent))).ToArray();

        void Awake()
        {
            if (!File.Exists(path))
                return;
            foreach (var line in File.ReadAllLines(path).Select(l => l.Split('\t')))
            {
                var field = fields.FirstOrDefault(f => f.Name == line[0]);
                field?.SetValue(this, Convert.ChangeType(line[1], field.FieldType, CultureInfo.InvariantCulture));
            }
        }

        void OnApplicationPause(bool paused)
        {
            if (paused)
                Save();
        }

        void OnApplicationQuit()
        {
            Save();
        }

        public void Save()
        {
            File.WriteAllLines(path, fields.Select(f => f.Name + "\t" + Convert.ToString(f.GetValue(this), CultureInfo.InvariantCulture)));
        }
    }
}
