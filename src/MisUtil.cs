/*
 * Reads machine identity values from the local host through CIM sessions over DCOM with a
 * 30-second timeout, and reads the Windows update build number from the registry. Each query
 * helper opens its own session, runs one WQL query and returns the value of the first property
 * with a matching name. It returns an empty string if no instance has that property, or null if
 * the property's value is null. The public getters log any exception through GiftBoxCore.LogStatic
 * with a numeric code and return what they have read so far.
 */
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Options;
using GiftBox.Core;
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

namespace GiftBox.Agent
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/windows/win32/api/WbemDisp/nn-wbemdisp-iswbemservices
    /// </summary>
   
    internal class MisUtil
    {
        private static readonly string classname = "MisUtil";
       
        /// <summary>
        /// The query targets meta_class, so the value comes from the class definition rather than
        /// from instance data; the classname parameter hides the static field of the same name.
        /// </summary>
        public static string GetValueFromMMIObject4Class(string name, string classname, string mmiNameSpace = @"root\cimv2")
        {
            DComSessionOptions dop = new DComSessionOptions();
            dop.Timeout = TimeSpan.FromSeconds(30);

            using CimSession session = CimSession.Create("localhost", dop);
           
            String str = "";
            bool bFor = false;

            // The class name is quoted as a string in the WQL text; this queries the class
            // definition, not its instances.
            IEnumerable<CimInstance> queryInstance = session.QueryInstances(mmiNameSpace, "WQL", "select * FROM meta_class WHERE __class = '" + classname + "'");
            // bFor carries the inner loop's break outward, so the search ends at the first
            // matching property in the first instance that has it.
            foreach (CimInstance c in queryInstance)
            {
                foreach (CimProperty p in c.CimInstanceProperties)
                {
                    if (p.Name == name)
                    {
                        bFor = true;
                        str = p.Value?.ToString();
                        break;
                    }
                }

                if (bFor)
                    break;
            }



            return str;
        }

        public static string GetValueFromMMIObject(string name, string mmiObjectName, string mmiNameSpace = @"root\cimv2")
        {
            DComSessionOptions dop = new DComSessionOptions();
            dop.Timeout = TimeSpan.FromSeconds(30);

            using CimSession session = CimSession.Create("localhost", dop);

            String str = "";
            bool bFor = false;

            // Every instance of the class is returned, but only the first one that carries the
            // named property supplies the value, so any later instances are ignored.
            IEnumerable<CimInstance> queryInstance = session.QueryInstances(mmiNameSpace, "WQL", "select * from " + mmiObjectName);
            foreach (CimInstance c in queryInstance)
            {
                foreach (CimProperty p in c.CimInstanceProperties)
                {
                    if (p.Name == name)
                    {
                        bFor = true;
                        str = p.Value?.ToString();
                        break;
                    }
                }

                if (bFor)
                    break;
            }



            return str;
        }

        /// <summary>
        /// bBIOS picks the Win32_BIOS serial by default and the Win32_BaseBoard serial when false;
        /// a failed query leaves the empty string.
        /// </summary>
        public static string GetLocalSn(bool bBIOS=true)
        {
            string strSN = string.Empty;
            try {
                strSN = GetValueFromMMIObject("SerialNumber", bBIOS ? "Win32_BIOS" : "Win32_BaseBoard");
            } catch ( Exception exp)
            {
               GiftBoxCore.LogStatic(classname,"Exception: "+ exp.Message, 110);
            }
            
            return strSN;
        }

        public static string GetModelName()
        {
            string sModelName = string.Empty;
            try
            {
                // This property is read from the root\WMI namespace, not root\cimv2.
                sModelName = GetValueFromMMIObject("BaseBoardProduct", "MS_SystemInformation", @"root\WMI");
            }
            catch (Exception exp)
            {
                GiftBoxCore.LogStatic(classname, "Exception: " + exp.Message, 142);
            }
            return sModelName;
        }
       
        public static string GetOSVersion()
        {
            string osVer = string.Empty;
            try
            {
                osVer = GetValueFromMMIObject("Version", "Win32_OperatingSystem",@"root\cimv2");
            }
            catch (Exception exp)
            {
                GiftBoxCore.LogStatic(classname, "Exception: " + exp.Message, 183);
            }

            // Appends the UBR value, so version "10.0.19045" with UBR 3803 becomes
            // "10.0.19045.3803". If the earlier query failed, the result is ".3803". If the key or
            // value is missing, the version is returned unchanged.
            try
            { 
                using RegistryKey regVerInfo = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                osVer += "." + regVerInfo.GetValue("UBR").ToString();
            }
            catch (Exception exp)
            {
                GiftBoxCore.LogStatic(classname, "Exception: " + exp.Message, 208);
            }
            return osVer;
        }
    }
}
