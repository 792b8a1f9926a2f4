// Stand-in for the game and its script host: seats the player in a vehicle with a front passenger,
// creates each Script type of the dll named on the command line, then raises the script's events from
// typed lines (see README.md) and prints what changed after each.
using GTA;
using GTA.Math;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

public static class Host
{
    public static Vehicle Vehicle;
    public static Ped Passenger;
    public static Script[] Scripts;

    public static void Start(string dll, bool bike)
    {
        Model model = new Model(bike ? 2 : 1) { IsBike = bike, Dimensions = bike ? new Vector3(0.4f, 1.1f, 0.7f) : new Vector3(1.5f, 3.25f, 1f) };
        Vehicle = new Vehicle { Model = model, Position = new Vector3(100, 200, 30), Heading = 90 };
        Game.Player.Character = new Ped { Heading = 90 };
        Game.Player.Character.SetIntoVehicle(Vehicle, VehicleSeat.Driver);
        Seat();
        Scripts = Assembly.LoadFrom(dll).GetTypes().Where(t => t.IsSubclassOf(typeof(Script))).Select(t => (Script)Activator.CreateInstance(t)).ToArray();
    }

    public static void Seat()
    {
        Passenger = new Ped();
        Passenger.SetIntoVehicle(Vehicle, VehicleSeat.Passenger);
    }

    public static void Tick()
    {
        foreach (Script script in Scripts) script.RaiseTick();
    }

    // Presses and releases key, with holdKey down.
    public static void Press(Keys key, Keys holdKey = Keys.None)
    {
        Game.KeysDown.Add(holdKey);
        foreach (Script script in Scripts) script.RaiseKeyUp(key);
        Game.KeysDown.Remove(holdKey);
    }

    // Holds key while Tick runs every Interval for ms, then releases it.
    public static void Hold(Keys key, int ms)
    {
        Game.KeysDown.Add(key);
        for (int t = Scripts[0].Interval; t <= ms; t += Scripts[0].Interval) Tick();
        Game.KeysDown.Remove(key);
        Press(key);
    }

    public static void Run(string line)
    {
        string[] words = line.Trim().Split(' ', '+');
        if (words[0] == "passenger") Seat();
        else if (words[0] == "hold") Hold(Key(words[1]), int.Parse(words[2]));
        else if (Enum.IsDefined(typeof(GTA.Control), words[0]))
        {
            Game.ControlsDown.Add((GTA.Control)Enum.Parse(typeof(GTA.Control), words[0]));
            Tick();
            Game.ControlsDown.Clear();
            Tick();
        }
        else if (words.Length == 2) Press(Key(words[1]), Key(words[0]));
        else Press(Key(words[0]));
    }

    static Keys Key(string name) => (Keys)Enum.Parse(typeof(Keys), name, true);

    static void Main(string[] args)
    {
        Start(args[0], args.Contains("bike"));
        string[] shown = { };
        for (string line = ""; line != null; line = Console.ReadLine())
        {
            if (line != "") Run(line);
            string[] state =
            {
                "passenger seat: " + (Vehicle.IsSeatFree(VehicleSeat.Passenger) ? "free" : "taken"),
                Passenger.IsInVehicle() ? "" : $"ejected passenger: position {Passenger.Position}, force {Passenger.Force}, collision {Passenger.HasCollision}, high fall {Passenger.Euphoria.HighFall.Duration} ms",
                "front-right door: " + (Vehicle.IsDoorBroken(VehicleDoor.FrontRightDoor) ? "broken" : "on"),
            };
            foreach (string change in state.Except(shown)) if (change != "") Console.WriteLine(change);
            shown = state;
        }
    }
}
