/*
 * Prints hardware and OS identifiers when given no or one argument; given a property and a class
 * name, it prints that value from an instance query and from the class definition.
 */
using System;

namespace GiftBox.Agent
{
    internal class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("BIOS serial: " + MisUtil.GetLocalSn());
                Console.WriteLine("Board serial: " + MisUtil.GetLocalSn(false));
                Console.WriteLine("Model: " + MisUtil.GetModelName());
                Console.WriteLine("OS version: " + MisUtil.GetOSVersion());
                return;
            }
            // An optional third argument selects the namespace.
            string ns = args.Length > 2 ? args[2] : @"root\cimv2";
            Console.WriteLine("Instance: " + MisUtil.GetValueFromMMIObject(args[0], args[1], ns));
            Console.WriteLine("Class: " + MisUtil.GetValueFromMMIObject4Class(args[0], args[1], ns));
        }
    }
}
