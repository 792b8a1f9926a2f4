// Stand-in for the game's .NET script host API (ScriptHookVDotNet2): only the members that the script
// calls and the runner needs. The game, its physics and its renderer are not rebuilt: entities keep
// the state that the script and the runner set, and nothing moves on its own.
using GTA.Math;
using GTA.NaturalMotion;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.X * f, a.Y * f, a.Z * f);
        public override string ToString() => $"({X:0.##}, {Y:0.##}, {Z:0.##})";
    }
}

namespace GTA.NaturalMotion
{
    public class Euphoria { public HighFall HighFall = new HighFall(); }

    public class HighFall
    {
        public int Duration;
        public void Start(int duration) { Duration = duration; }
    }
}

namespace GTA.Native
{
    public enum Hash : ulong { GET_MODEL_DIMENSIONS }

    public class InputArgument
    {
        public object Value;
        public static implicit operator InputArgument(int value) => new InputArgument { Value = value };
        public static implicit operator InputArgument(uint value) => new InputArgument { Value = value };
        public static implicit operator InputArgument(Entity value) => new InputArgument { Value = value };
    }

    public class OutputArgument : InputArgument
    {
        public T GetResult<T>() => (T)Value;
    }

    public static class Function
    {
        // Answers GET_MODEL_DIMENSIONS (model hash, out min, out max); any other native does nothing here.
        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            if (hash != Hash.GET_MODEL_DIMENSIONS) return;
            Vector3 max = Model.All[(int)(uint)arguments[0].Value].Dimensions;
            arguments[1].Value = max * -1;
            arguments[2].Value = max;
        }
    }
}

namespace GTA
{
    public enum Control { VehicleDuck = 73 }
    public enum VehicleSeat { Driver = -1, Passenger }
    public enum VehicleDoor { FrontRightDoor }

    public abstract class Script
    {
        protected Script()
        {
            Filename = GetType().Assembly.Location;
            Settings = new ScriptSettings(Path.ChangeExtension(Filename, ".ini"));
        }
        public string Filename { get; }
        public ScriptSettings Settings { get; }
        public int Interval { get; set; }
        public event EventHandler Tick;
        public event KeyEventHandler KeyUp;
        /// <summary>
        /// Here Wait returns at once and ignores ms, while in ScriptHookVDotNet it pauses the
        /// calling script for that long.
        /// </summary>
        public static void Wait(int ms) { }
        public void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
        public void RaiseKeyUp(Keys key) => KeyUp?.Invoke(this, new KeyEventArgs(key));
    }

    // An INI file: [SECTION] lines, then KEY=VALUE lines.
    public class ScriptSettings
    {
        readonly string path;
        readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public ScriptSettings(string path)
        {
            this.path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                if (line.Trim().StartsWith("[")) section = line.Trim().Trim('[', ']');
                else if (pair.Length == 2) SetValue(section, pair[0].Trim(), pair[1].Trim());
            }
        }

        public T GetValue<T>(string section, string key, T defaultValue)
        {
            Dictionary<string, string> keys;
            string value;
            if (!sections.TryGetValue(section, out keys) || !keys.TryGetValue(key, out value)) return defaultValue;
            if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), value, true);
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public void SetValue<T>(string section, string key, T value)
        {
            if (!sections.ContainsKey(section)) sections[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            sections[section][key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Save() => File.WriteAllLines(path, sections.SelectMany(s => s.Value.Select(k => k.Key + "=" + k.Value).Prepend("[" + s.Key + "]")));
    }

    public static class UI
    {
        /// <summary>
        /// The duration is ignored and the text goes to the console, while the game shows a
        /// subtitle on screen for that many milliseconds.
        /// </summary>
        public static void ShowSubtitle(string message, int duration) => Console.WriteLine(message);
        public static void Notify(string message, bool blinking) => Console.WriteLine(message);
    }

    public class Player { public Ped Character; }

    public static class Game
    {
        public static Player Player = new Player();
        public static readonly HashSet<Keys> KeysDown = new HashSet<Keys>();
        public static readonly HashSet<Control> ControlsDown = new HashSet<Control>();
        public static bool IsKeyPressed(Keys key) => KeysDown.Contains(key);
        /// <summary>
        /// The index argument is ignored here; only the control itself is looked up.
        /// </summary>
        public static bool IsEnabledControlPressed(int index, Control control) => ControlsDown.Contains(control);
    }

    public class Model
    {
        public static readonly Dictionary<int, Model> All = new Dictionary<int, Model>();
        public readonly int Hash;
        public bool IsBike;
        public Vector3 Dimensions;
        public Model(int hash) { Hash = hash; All[hash] = this; }
    }

    // Heading is in degrees about the Z axis; at 0 the entity faces +Y and its right is +X.
    public class Entity
    {
        public Model Model;
        public Vector3 Position, Force;
        public float Heading;
        public bool IsAlive = true, FreezePosition, HasCollision = true;

        /// <summary>
        /// This always reports true, while the library checks whether the game entity still exists.
        /// </summary>
        public bool Exists() => true;
        public Vector3 RightVector => new Vector3((float)System.Math.Cos(Heading * System.Math.PI / 180), (float)System.Math.Sin(Heading * System.Math.PI / 180), 0);
        /// <summary>
        /// Fixed straight up here, while the game derives the up vector from the entity's current
        /// rotation, so it tilts with the entity.
        /// </summary>
        public Vector3 UpVector => new Vector3(0, 0, 1);
        public Vector3 GetOffsetInWorldCoords(Vector3 offset)
        {
            Vector3 right = RightVector;
            return Position + right * offset.X + new Vector3(-right.Y, right.X, 0) * offset.Y + UpVector * offset.Z;
        }
        public Vector3 GetOffsetFromWorldCoords(Vector3 world)
        {
            Vector3 right = RightVector, d = world + Position * -1;
            return new Vector3(d.X * right.X + d.Y * right.Y, d.Y * right.X - d.X * right.Y, d.Z);
        }
        public void ApplyForce(Vector3 force) { Force += force; }
    }

    public class Ped : Entity
    {
        public Vehicle CurrentVehicle;
        public Euphoria Euphoria = new Euphoria();
        public Ped Task => this; // the ped's task list is the ped itself here
        public bool IsInVehicle() => CurrentVehicle != null;

        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            CurrentVehicle = vehicle;
            vehicle.Seats[seat] = this;
            Position = vehicle.Position;
        }

        // Takes the ped out of its seat; it stays where it was until moved.
        public void ClearAllImmediately()
        {
            if (IsInVehicle()) CurrentVehicle.Seats.Remove(CurrentVehicle.Seats.First(s => s.Value == this).Key);
            CurrentVehicle = null;
        }
    }

    public class Vehicle : Entity
    {
        public readonly Dictionary<VehicleSeat, Ped> Seats = new Dictionary<VehicleSeat, Ped>();
        public readonly List<VehicleDoor> BrokenDoors = new List<VehicleDoor>();

        public bool IsSeatFree(VehicleSeat seat) => !Seats.ContainsKey(seat);
        public Ped GetPedOnSeat(VehicleSeat seat) => IsSeatFree(seat) ? null : Seats[seat];
        public bool IsDoorBroken(VehicleDoor door) => BrokenDoors.Contains(door);
        // Opening and the breakable flag belong to the game's animation and damage model, not rebuilt.
        public void OpenDoor(VehicleDoor door, bool loose, bool instantly) { }
        public void SetDoorBreakable(VehicleDoor door, bool isBreakable) { }
        public void BreakDoor(VehicleDoor door) { BrokenDoors.Add(door); }
    }
}
