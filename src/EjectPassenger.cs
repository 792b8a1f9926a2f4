/*
 * Ejects the front passenger of the player's vehicle with a sound, a ragdoll and a push either up
 * or to the right, driven by a key release, a controller button or a held switch key. The
 * constructor reads all settings from the script's INI file and hooks a 100 ms tick plus a key-up
 * handler. The tick polls the controller button and times how long the switch key is held, and
 * both it and onKeyUp call Eject. They share dontRegisterEject, so the key release that ends a
 * direction switch is swallowed rather than ejecting.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.NaturalMotion;
using System;
using System.IO;
using System.Media;
using System.Windows.Forms;

namespace EjectPassenger
{
    public class  EjectPassenger : Script
    {
        const string INI_SETTINGS_SECTION_STRING = "SETTINGS",
                    INI_FORCE_STRING = "FORCE",
                    INI_HOLD_KEY_STRING = "EJECT_HOLD_KEY",
                    INI_PRESS_KEY_STRING = "EJECT_PRESS_KEY",
                    INI_SWITCH_MODE_KEY = "SWITCH_EJECT_DIRECTION_MODE_KEY",
                    INI_MODE_STRING = "EJECT_DIRECTION_MODE",
                    INI_BREAK_DOOR_STRING = "BREAK_DOOR_WHEN_EJECT_SIDEWAYS",
                    INI_USE_CONTROLLER = "ENABLE_CONTROLLER_USE",
                    INI_CONTROLLER_BUTTON = "EJECT_CONTROLLER_BUTTON";
        //Force
        float force;

        //Key
        Keys holdKey, pressKey, switchModeKey;

        //bool
        bool breakDoor, useController, mode;
        /// <summary>
        /// Read as an int and cast to GTA.Control on each poll; the default is the VehicleDuck
        /// control.
        /// </summary>
        int controllerButton;

        /// <summary>
        /// Milliseconds the switch key has been held, counted as 100 per tick because the interval
        /// is 100 ms.
        /// </summary>
        uint timeSwitchKeyHeld = 0;
        /// <summary>
        /// While true the tick does nothing, so neither the controller nor the switch timer act
        /// until onKeyUp clears it.
        /// </summary>
        bool dontRegisterEject = false;
        /// <summary>
        /// Edge flag so a held controller button ejects once per press rather than once per tick.
        /// </summary>
        bool controllerButtonJustPressed = false;

        /// <summary>
        /// Loaded once in the constructor so each eject only has to play it.
        /// </summary>
        SoundPlayer soundPlayer = new SoundPlayer( Properties.Resources.Woosh );
        public EjectPassenger()
        {
            // Builds the INI path by swapping the script file's extension for .ini; a missing file
            // only shows this notice, and each GetValue falls back to its default.
            if( !File.Exists( Filename.Substring( 0, Filename.LastIndexOf(".") ) + ".ini" ) )
            {
                UI.ShowSubtitle( "INI file does not exist. Using default values (PageDown to eject).", 5000 );
            } 

            force = Settings.GetValue<float>( INI_SETTINGS_SECTION_STRING, INI_FORCE_STRING, 150f);

            // Any value other than "up" in any case, such as "Sideways", sets mode to true, which
            // means sideways.
            mode = Settings.GetValue(INI_SETTINGS_SECTION_STRING, INI_MODE_STRING, "up").ToLower() != "up";

            breakDoor = Settings.GetValue(INI_SETTINGS_SECTION_STRING, INI_BREAK_DOOR_STRING, true);

            holdKey = Settings.GetValue(INI_SETTINGS_SECTION_STRING, INI_HOLD_KEY_STRING, Keys.None);

            pressKey = Settings.GetValue(INI_SETTINGS_SECTION_STRING, INI_PRESS_KEY_STRING, Keys.PageDown);

            // Defaults to the same key as pressKey, so holding PageDown for 1.5 s switches
            // direction, and releasing it after a shorter hold ejects.
            switchModeKey = Settings.GetValue(INI_SETTINGS_SECTION_STRING, INI_SWITCH_MODE_KEY, Keys.PageDown);

            useController = Settings.GetValue(INI_SETTINGS_SECTION_STRING, INI_USE_CONTROLLER, true);

            controllerButton = Settings.GetValue(INI_SETTINGS_SECTION_STRING, INI_CONTROLLER_BUTTON, (int)GTA.Control.VehicleDuck);

            soundPlayer.Load();

            KeyUp += onKeyUp; 
            Interval = 100;
            Tick += EjectPassenger_Tick;
		}

        /// <summary>
        /// Returns only the maximum corner of the model's bounding box; the minimum corner is
        /// discarded.
        /// </summary>
        Vector3 GetModelMaxDimensions(int hash)
        {
            OutputArgument dimmin = new OutputArgument(),
                            dimmax = new OutputArgument();

            Function.Call(Hash.GET_MODEL_DIMENSIONS, (uint)hash, dimmin, dimmax);

            return dimmax.GetResult<Vector3>();
        }

        void Eject()
        {
            Ped player = Game.Player.Character;
            if (player.Exists() && player.IsAlive && player.IsInVehicle())
            {
                Vehicle vehicle =  player.CurrentVehicle;
                if (vehicle.Exists() && vehicle.IsAlive && !vehicle.IsSeatFree(VehicleSeat.Passenger))
                {
                    Ped passenger = vehicle.GetPedOnSeat(VehicleSeat.Passenger);
                    if (passenger.Exists() && passenger.IsAlive && passenger != player)
                    {
                        passenger.Task.ClearAllImmediately();
                        // Waits up to 2000 script waits for the cleared tasks to take the
                        // passenger out of the seat.
                        for (int k = 0; k < 2000;k++)
                        {
                            if (!passenger.IsInVehicle()) break;
                            Script.Wait(1);
                        }
                        if (!passenger.IsInVehicle())
                        {
                            passenger.FreezePosition = true;

                            Vector3 dims = GetModelMaxDimensions( vehicle.Model.Hash );

                            // Places the passenger relative to the vehicle at dims.X/1.5,
                            // dims.Y/3.25 and one unit down; a maximum extent of (1.2, 2.6, 0.9)
                            // gives an offset of (0.8, 0.8, -1).
                            passenger.Position = vehicle.GetOffsetInWorldCoords(new Vector3(dims.X/1.5f, dims.Y/3.25f, -1f));

                            soundPlayer.Play();
                            passenger.FreezePosition = false;

                            passenger.Euphoria.HighFall.Start(3500);

                            // The door is broken only in sideways mode, and only if it is not
                            // already broken.
                            if (breakDoor && mode && !vehicle.IsDoorBroken(VehicleDoor.FrontRightDoor))
                            {
                                vehicle.OpenDoor(VehicleDoor.FrontRightDoor, true, false);
                                vehicle.SetDoorBreakable(VehicleDoor.FrontRightDoor, true);
                                vehicle.BreakDoor(VehicleDoor.FrontRightDoor);
                            }

                            passenger.HasCollision = false;

                            // Pushes along the player's right vector in sideways mode and along
                            // the up vector otherwise, and always up on bikes. With the default
                            // force of 150, the push is 150 times that direction.
                            passenger.ApplyForce((mode && !vehicle.Model.IsBike ? player.RightVector : player.UpVector) * force );

                            Function.Call(unchecked((Hash)0xBC9AE166038A5CEC), passenger, 8, 0, 0);

                            //waits until the passenger has cleared the vehicle's dimensions or the wait loop runs out
                            for (int k = 0;k < 2000;k++)
                            {
                                Vector3 offset = vehicle.GetOffsetFromWorldCoords(passenger.Position);
                                // Passes once the passenger is farther from the vehicle centre
                                // than its model extent, along the push: X for sideways, Z for up.
                                // A passenger still inside keeps collision off for up to 2000 waits.
                                if( mode && !vehicle.Model.IsBike ? offset.X > dims.X : offset.Z > dims.Z )
                                {
                                    break;
                                }
                                Script.Wait(1);
                            }

                            passenger.HasCollision = true;

                            return;
                        }
                        //passenger could not be taken out of the vehicle
                        UI.Notify("Was not able to eject passenger...", true);
                    }
                }
            }
        }
      
        private void EjectPassenger_Tick(object sender, EventArgs e)
        {
            //Hold logic
            if (!dontRegisterEject)
            {            
                if (useController)
                {
                    // Polled every 100 ms, so a tap shorter than one tick can be missed.
                    if (Game.IsEnabledControlPressed(2, (GTA.Control) controllerButton ))
                    {
                        if (!controllerButtonJustPressed)
                        {
                            controllerButtonJustPressed = true;
                            Eject();
                        }
                    }
                    else
                    {
                        controllerButtonJustPressed = false;
                    }
                }

                if (Game.IsKeyPressed(switchModeKey))
                {
                    // With the 100 ms interval, 15 consecutive ticks with the key down reach 1500
                    // and flip the mode.
                    timeSwitchKeyHeld += 100;
                    if (timeSwitchKeyHeld >= 1500)
                    {
                        timeSwitchKeyHeld = 0;
                        // Set here so the key release that ends this hold does not also trigger an
                        // eject; onKeyUp clears it on that release instead of ejecting.
                        dontRegisterEject = true;
                        mode = !mode;
                        string mode_str = (mode ? "sideways" : "up");
                        // Saves the new direction to the INI so it persists into the next session.
                        Settings.SetValue(INI_SETTINGS_SECTION_STRING, INI_MODE_STRING, mode_str);
                        Settings.Save();
                        UI.ShowSubtitle("Eject direction is now: " + mode_str, 3000);
                    }
                }
                else
                {
                    timeSwitchKeyHeld = 0;
                }
            }
        }
        private void onKeyUp(object sender, KeyEventArgs e){
            // Swallows the release that ends a direction switch and clears the flag, so the tick
            // resumes.
            if (dontRegisterEject && e.KeyCode == switchModeKey)
            {
                dontRegisterEject = false;
            }
            else if (e.KeyCode == pressKey)
            {
                // With no hold key configured (Keys.None), the press key alone is enough.
                if (holdKey == Keys.None || Game.IsKeyPressed(holdKey))
                {
                    // Clears the flag here when switchModeKey differs from pressKey and the press
                    // key is released first, but in that case it still does not eject.
                    if (dontRegisterEject)
                    {
                        dontRegisterEject = false;
                    }
                    else
                    {
                        // Resets the switch timer so a press key that is also the switch key
                        // starts its next hold from zero.
                        timeSwitchKeyHeld = 0;
                        Eject();
                    }
                }
            }
        }
    }
}
