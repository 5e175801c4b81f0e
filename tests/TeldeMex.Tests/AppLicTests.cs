/*
 * Exercises AppLic against a fresh temporary folder per test. WriteLic writes the licence XML for
 * the TeldeMex application, packs it with the class password into TeldeMex.lic and deletes the
 * loose XML, so only the packed file remains. CPU ID tests compare against /proc/cpuinfo, so they
 * expect a Linux machine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using C_Zip;
using MyLic;
using Xunit;

namespace TeldeMex.Tests
{
    public class AppLicTests : IDisposable
    {
        private const string ClassPassword = "YOUR_CLASS_PASSWORD";

        /// <summary>
        /// xUnit builds one instance per test, so no two tests share this GUID folder, and Dispose
        /// removes it with all its contents.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly AppLic Lic = new AppLic(ClassPassword, "");

        public AppLicTests()
        {
            Directory.CreateDirectory(Dir);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        private string WriteLic(string MachineId, DateTime XDate)
        {
            string Xml = Path.Combine(Dir, "MyLicense.xml");
            // The expiry date is written month first with a four-digit year, in the MM/dd/yyyy
            // pattern.
            new XElement("MyLicense", new XElement("MyAppLic", new XElement("TeldeMex",
                new XElement("MachineID", new XAttribute("ID", MachineId), new XAttribute("XDate", XDate.ToString("MM/dd/yyyy")))))).Save(Xml);
            string LicPath = Path.Combine(Dir, "TeldeMex.lic");
            // Passing false drops the folder path, so the archive holds MyLicense.xml at its root.
            new ZipClass().AddFileToNewZipFile(new List<string> { Xml }, LicPath, ClassPassword, false);
            File.Delete(Xml);
            return LicPath;
        }

        [Fact]
        public void Constructor_RefusesAWrongClassPassword()
        {
            // A wrong class password must fail in the constructor with a plain Exception carrying
            // exactly this text.
            Assert.Equal("Class password not correct!", Assert.Throws<Exception>(() => new AppLic("wrong", "")).Message);
        }

        [Fact]
        public void GetCPUID_GivesOneIdPerProcessor_AndGetFirstCPUIDANumber()
        {
            // Each processor block of /proc/cpuinfo starts with a processor line, and blank IDs
            // are left out of the other count.
            int Processors = File.ReadAllLines("/proc/cpuinfo").Count(Line => Line.StartsWith("processor"));
            Assert.Equal(Processors, Lic.GetCPUID().Count(Id => Id != ""));
            // The first ID must parse as a whole decimal number, so an ID containing hex letters
            // fails here.
            Assert.True(long.TryParse(Lic.GetFirstCPUID(), out long Unused));
        }

        [Fact]
        public void CheckLicense_WithoutLicenceFile_RefusesWithTheMachineNumber()
        {
            List<string> Status = null;
            Exception Ex = Assert.Throws<Exception>(() => Lic.CheckLicense(Dir, "TeldeMex", ref Status));
            Assert.Contains("No valid license", Ex.Message);
            Assert.Contains(Lic.GetFirstCPUID(), Ex.Message);
        }

        [Fact]
        public void CheckLicense_RefusesAnotherMachinesIdAndAnExpiredDate()
        {
            // This licence has machine ID 1 and an expiry a year ahead, so only the ID mismatch
            // can cause the refusal.
            WriteLic("1", DateTime.Now.AddYears(1));
            List<string> Status = null;
            Assert.Contains("Current CPU ID:" + Lic.GetFirstCPUID(), Assert.Throws<Exception>(() => Lic.CheckLicense(Dir, "TeldeMex", ref Status)).Message);

            // The second constructor argument is the licence file path. Here the ID matches the
            // machine, but the date lies one day back.
            AppLic Expired = new AppLic(ClassPassword, WriteLic(Lic.GetFirstCPUID(), DateTime.Now.AddDays(-1)));
            Assert.Empty(Expired.GetValicLicElementList("TeldeMex", out Status));
            // With the only entry expired, Status holds just the current CPU ID line.
            Assert.Equal(new[] { "Current CPU ID:" + Lic.GetFirstCPUID() }, Status);
        }

        [Fact]
        public void IsPassWordOk_RefusesEmptyNonNumericAndOutOfRange()
        {
            // A single space, letters, and a number above one million are each refused.
            Assert.False(Lic.IsPassWordOk(" "));
            Assert.False(Lic.IsPassWordOk("abc"));
            Assert.False(Lic.IsPassWordOk("1000001"));
        }
    }
}
