/*
 * Drives a networked power switch through the Ipstecker class: it reads the plug states, switches
 * plugs 1 to 3 on, reads them again, switches the same plugs off and reads a third time. Each
 * reading is printed by DisplayState. Every read is a fresh GetState call, so each printout
 * reflects whatever the device returns at that moment.
 */
using System;
using System.Collections.Generic;
using IPSteckerLib;

namespace IpsteckerExample
{
    class Program
    {
        static void Main(string[] args)
        {
            // The empty second argument is passed as given; the host comes from the first
            // command-line argument, and the IP literal is the default when none is given.
            var ipStecker = new Ipstecker(args.Length > 0 ? args[0] : "192.168.0.219", "");
            var states = ipStecker.GetState();

            Console.WriteLine("Actual state:");
            DisplayState(states);

            Console.WriteLine("\nSwitch on: plug 1");
            ipStecker.PlugSwitchTo(1, Ipstecker.State.ON);
            Console.WriteLine("Switch on: plug 2");
            ipStecker.PlugSwitchTo(2, Ipstecker.State.ON);
            Console.WriteLine("Switch on: plug 3");
            ipStecker.PlugSwitchTo(3, Ipstecker.State.ON);

            // The state is fetched again instead of reusing the first dictionary, so the listing
            // shows what GetState returns after the three on-commands.
            states = ipStecker.GetState();
            Console.WriteLine("\nActual state:");
            DisplayState(states);

            Console.WriteLine("\nSwitch off: plug 1");
            ipStecker.PlugSwitchTo(1, Ipstecker.State.OFF);
            Console.WriteLine("Switch off: plug 2");
            ipStecker.PlugSwitchTo(2, Ipstecker.State.OFF);
            Console.WriteLine("Switch off: plug 3");
            ipStecker.PlugSwitchTo(3, Ipstecker.State.OFF); 
            
            states = ipStecker.GetState();
            Console.WriteLine("\nActual state:");
            DisplayState(states);

            // Blocks until Enter is pressed, keeping the console open after the final listing.
            Console.ReadLine();

        }

        private static void DisplayState(Dictionary<int, Ipstecker.State> states)
        {
            // Plugs print in the dictionary's enumeration order; nothing here sorts them by key.
            foreach (var state in states)
            {
                Console.WriteLine("Plug {0} state: {1}", state.Key, state.Value.ToString());
            }
        }
    }
}
