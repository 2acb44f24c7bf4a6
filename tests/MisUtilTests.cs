/*
 * Tests the lookup helpers against repository text files and a registry, kept apart from the
 * machine. Each class file holds instances as Name=Value lines separated by blank lines, in a
 * folder per namespace. The static constructor points the registry at a temp folder before any
 * test runs. Each test instance gets its own repository through an environment variable, so values
 * written by one test are not seen by another.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace GiftBox.Agent.Tests
{
    public class MisUtilTests
    {
        /// <summary>
        /// Temp is shared by every test, while repository is fresh for each test class instance,
        /// which xUnit creates for each test.
        /// </summary>
        static readonly string Temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly string repository = Path.Combine(Temp, Guid.NewGuid().ToString());

        static MisUtilTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Temp, "registry"));
        }

        public MisUtilTests()
        {
            Environment.SetEnvironmentVariable("CIM_REPOSITORY", repository);
        }

        void Put(string cls, string text, string ns = "root/cimv2")
        {
            Directory.CreateDirectory(Path.Combine(repository, ns));
            File.WriteAllText(Path.Combine(repository, ns, cls + ".txt"), text);
        }

        static RegistryKey CurrentVersion()
        {
            // CreateSubKey opens the key as writable and creates it in the temp registry if it is
            // absent.
            return Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
        }

        [Fact]
        public void ReadsFirmwareAndBoardSerial()
        {
            Put("Win32_BIOS", "SerialNumber=B1\n");
            Put("Win32_BaseBoard", "SerialNumber=M1\n");
            Assert.Equal("B1", MisUtil.GetLocalSn());
            Assert.Equal("M1", MisUtil.GetLocalSn(false));
        }

        [Fact]
        public void ReadsModelFromWmiNamespace()
        {
            Put("MS_SystemInformation", "BaseBoardProduct=P7\n", "root/WMI");
            Assert.Equal("P7", MisUtil.GetModelName());
        }

        [Fact]
        public void OSVersionAppendsUbrAndStaysWithoutIt()
        {
            Put("Win32_OperatingSystem", "Version=10.0.19045\n");
            CurrentVersion().SetValue("UBR", 3803);
            Assert.Equal("10.0.19045.3803", MisUtil.GetOSVersion());
            CurrentVersion().DeleteValue("UBR");
            Assert.Equal("10.0.19045", MisUtil.GetOSVersion());
        }

        [Fact]
        public void FirstInstanceWithPropertyWinsMissingGivesEmptyNullGivesNull()
        {
            // Three instances: A=1; B=2 with a bare C; B=3. B yields 2 from the second instance,
            // absent D yields empty, and C without a value yields null.
            Put("X", "A=1\n\nB=2\nC\n\nB=3\n");
            Assert.Equal("2", MisUtil.GetValueFromMMIObject("B", "X"));
            Assert.Equal("", MisUtil.GetValueFromMMIObject("D", "X"));
            Assert.Null(MisUtil.GetValueFromMMIObject("C", "X"));
        }

        [Fact]
        public void ClassDefinitionHasClassNameAndNoDefaults()
        {
            Put("X", "A=1\n");
            Assert.Equal("X", MisUtil.GetValueFromMMIObject4Class("__CLASS", "X"));
            Assert.Null(MisUtil.GetValueFromMMIObject4Class("A", "X"));
        }

        [Fact]
        public void MissingClassIsLoggedWithItsNumberAndGivesEmpty()
        {
            var log = new StringWriter();
            Console.SetError(log);
            Assert.Equal("", MisUtil.GetLocalSn());
            Assert.Equal("", MisUtil.GetModelName());
            // Nothing was put, so both lookups fail, and each entry follows LogStatic's format of
            // class, number, colon, message.
            Assert.Contains("MisUtil 110: Exception: Invalid class: Win32_BIOS", log.ToString());
            Assert.Contains("MisUtil 142: ", log.ToString());
        }
    }
}
