/*
 * Each test writes or deletes the settings file next to the script's dll, starts it through Host,
 * then drives it with key presses, held keys, controller controls and ticks, and checks the
 * ejected passenger's seat, force, position and door state. Game.KeysDown, Game.ControlsDown and
 * Game.Player are static, so they carry over between tests. Every test therefore restarts through
 * Start, which builds a new vehicle, player and passenger.
 */
using GTA;
using GTA.Math;
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

// Runs the script as the runner does: its dll and settings file side by side, events raised by Host.
public class EjectPassengerTests
{
    /// <summary>
    /// The script reads its settings from its assembly path with the extension changed to .ini, so
    /// the settings file must sit beside this dll.
    /// </summary>
    static readonly string Dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EjectPassenger.dll");

    static void Start(string settings, bool bike = false)
    {
        // With null, the file is removed so the script takes the path for a missing settings file.
        if (settings == null) File.Delete(Path.ChangeExtension(Dll, ".ini"));
        else File.WriteAllText(Path.ChangeExtension(Dll, ".ini"), "[SETTINGS]\n" + settings);
        Host.Start(Dll, bike);
    }

    [Fact]
    public void SettingsFileChangesForceDirectionAndPressKey()
    {
        Start("FORCE=50\nEJECT_DIRECTION_MODE=Sideways\nEJECT_PRESS_KEY=F5");
        // PageDown no longer ejects once EJECT_PRESS_KEY points to F5.
        Host.Press(Keys.PageDown);
        Assert.True(Host.Passenger.IsInVehicle());
        Host.Press(Keys.F5);
        // At heading 90, RightVector is about (0, 1, 0), so sideways mode with FORCE=50 gives
        // about (0, 50, 0).
        Assert.Equal(Game.Player.Character.RightVector * 50, Host.Passenger.Force);
    }

    [Fact]
    public void WithoutSettingsFilePressKeyEjectsUpwardWithDefaults()
    {
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Start(null);
        Assert.Contains("INI file does not exist", output.ToString());
        Host.Press(Keys.PageDown);
        Ped passenger = Host.Passenger;
        Assert.True(Host.Vehicle.IsSeatFree(VehicleSeat.Passenger));
        Assert.False(passenger.IsInVehicle());
        Assert.Equal(new Vector3(99, 201, 29), passenger.Position);
        // An upward force of 150 and a 3500 ms high fall are the values used when there is no
        // settings file.
        Assert.Equal(new Vector3(0, 0, 150), passenger.Force);
        Assert.Equal(3500, passenger.Euphoria.HighFall.Duration);
        Assert.True(passenger.HasCollision);
        Assert.False(passenger.FreezePosition);
        Assert.Empty(Host.Vehicle.BrokenDoors);
    }

    [Fact]
    public void ControllerButtonEjectsOncePerPress()
    {
        Start("");
        // Holding the control across ticks ejects only on the first tick. A passenger seated while
        // it is still held stays put until the control is released and pressed again.
        Game.ControlsDown.Add(GTA.Control.VehicleDuck);
        Host.Tick();
        Assert.False(Host.Passenger.IsInVehicle());
        Host.Seat();
        Host.Tick();
        Assert.True(Host.Passenger.IsInVehicle());
        Game.ControlsDown.Clear();
        Host.Tick();
        Host.Run("VehicleDuck");
        Assert.False(Host.Passenger.IsInVehicle());
    }

    [Fact]
    public void HoldingSwitchKeyFifteenTicksFlipsAndSavesModeWithoutEject()
    {
        Start("");
        // Hold ticks once per Interval from Interval up to ms. If Interval is 100, 1400 ms gives
        // 14 ticks, so the release ejects as a normal press, and 1500 ms gives 15 ticks, so the
        // mode flips instead.
        Host.Hold(Keys.PageDown, 1400);
        Assert.False(Host.Passenger.IsInVehicle());
        Host.Seat();
        Host.Hold(Keys.PageDown, 1500);
        Assert.True(Host.Passenger.IsInVehicle());
        Assert.Contains("EJECT_DIRECTION_MODE=sideways", File.ReadAllText(Path.ChangeExtension(Dll, ".ini")));
        Host.Press(Keys.PageDown);
        // After the flip the mode is sideways, so the push has no Z part.
        Assert.Equal(0, Host.Passenger.Force.Z);
        // A new settings file resets the mode and moves the switch to F6.
        Start("SWITCH_EJECT_DIRECTION_MODE_KEY=F6");
        Host.Hold(Keys.F6, 1500);
        Host.Press(Keys.PageDown);
        Assert.False(Host.Passenger.IsInVehicle());
    }

    [Fact]
    public void HoldKeyMustBeDown()
    {
        Start("EJECT_HOLD_KEY=ShiftKey");
        Host.Press(Keys.PageDown);
        Assert.True(Host.Passenger.IsInVehicle());
        Host.Run("ShiftKey+PageDown");
        Assert.False(Host.Passenger.IsInVehicle());
    }

    [Fact]
    public void NobodyIsEjectedFromEmptySeatOrWithPlayerOnFoot()
    {
        Start("");
        Ped passenger = Host.Passenger;
        // The passenger leaves the seat first, so the press has nobody to push and Force stays
        // zero.
        passenger.Task.ClearAllImmediately();
        Host.Press(Keys.PageDown);
        Assert.Equal(default(Vector3), passenger.Force);
        Host.Seat();
        Game.Player.Character.Task.ClearAllImmediately();
        Host.Press(Keys.PageDown);
        Assert.True(Host.Passenger.IsInVehicle());
    }

    [Fact]
    public void SidewaysBreaksFrontRightDoorOncePushesAlongPlayerRightAndBikesUp()
    {
        Start("EJECT_DIRECTION_MODE=sideways");
        Game.Player.Character.Heading = 0;
        Host.Press(Keys.PageDown);
        // Heading 0 makes RightVector (1, 0, 0), so a push of 150 gives (150, 0, 0).
        Assert.Equal(new Vector3(150, 0, 0), Host.Passenger.Force);
        Host.Seat();
        Host.Press(Keys.PageDown);
        // Two sideways ejections still leave only one entry in BrokenDoors.
        Assert.Equal(VehicleDoor.FrontRightDoor, Assert.Single(Host.Vehicle.BrokenDoors));
        Start("EJECT_DIRECTION_MODE=sideways", bike: true);
        Host.Press(Keys.PageDown);
        // On a bike, sideways mode still pushes straight up.
        Assert.Equal(new Vector3(0, 0, 150), Host.Passenger.Force);
    }
}
