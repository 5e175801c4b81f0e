/*
 * Checks whether the current Windows PC holds a license for a named application by matching
 * entries in an XML license document against a number derived from the processor ID that WMI
 * reports. The document is loaded through ZipClass.UnZipFileToXElement with the class password,
 * either by the constructor for one path or by CheckLicense for each .lic file in a folder. Each
 * load replaces the shared MyLicenseMainElm, and GetValicLicElementList and IsCPU_ID_And_XDate_OK
 * read whichever document was loaded last. GetFirstCPUID produces the numeric string that
 * MachineID entries are compared with. IsPassWordOk separately checks a numeric code computed from
 * today's date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Xml.Linq;
using System.Windows.Forms;
using C_Zip;
using System.IO;

namespace MyLic
{
    public class AppLic
    {

        /// <summary>
        /// The loaded license document. It stays null until the constructor gets a non-empty path
        /// or CheckLicense runs, and the lookup methods dereference it with no null check, so one
        /// of those must run first.
        /// </summary>
        private XElement MyLicenseMainElm;

        ZipClass Zip = new ZipClass();

        /// <summary>
        /// Kept from the constructor so that CheckLicense can open each .lic file with the same
        /// password.
        /// </summary>
        private string pass="";

        /// <summary>
        /// Throws unless Pass matches the expected class password, so no instance exists without
        /// it. An empty MyLicensePath creates the object without loading a document, leaving the
        /// load to CheckLicense.
        /// </summary>
        public AppLic(string Pass, string MyLicensePath)
        {
            if (Pass != "YOUR_CLASS_PASSWORD")
            {
                throw new Exception("Class password not correct!");
            }

            pass = Pass;


            if (MyLicensePath != "")
            {
                MyLicenseMainElm = ZipClass.UnZipFileToXElement("MyLicense.xml",MyLicensePath, Pass);
            }
        }


        public string GetPCName()
        {
            return Environment.MachineName;
        }



        /// <summary>
        /// Accepts only a string that trims to a valid int, and compares it with the code
        /// GetPassWord derives from the local date. An accepted code therefore stops matching at
        /// local midnight.
        /// </summary>
        public bool IsPassWordOk(string IntPassWord)
        {
            bool isOk = false;

            int intPassword = -1;

            if (IntPassWord.Trim() == "")
            {
                return isOk;
            }

            if (!(int.TryParse(IntPassWord.Trim(), out intPassword)))
            {
                return isOk;
            }

            DateTime dtNow = DateTime.Now;

            int CuryYYY = dtNow.Year;

            int Curmm = dtNow.Month;

            int CurDD = dtNow.Day;

            int CalPassWord = GetPassWord(CuryYYY, Curmm, CurDD);

            if (CalPassWord == intPassword)
            {
                isOk = true;
            }

            return isOk;


        }

        private int GetPassWord(int CurYYYY, int Curmm, int CurDD)
        {
            int PassWord = 0;

            int num100 = 100;
            int num100_1 = 100;

            // Year, month and day fold into Y + 100·M + 100·D, so month and day count only through
            // their sum. For example, month 3 day 15 and month 5 day 13 both give Y + 1800, and so
            // the same code.
            int intnum = CurYYYY + Curmm * num100_1 + CurDD * num100;

            double dbnum = (double)intnum;

            if (dbnum < 0) dbnum *= -1;

            // The value is treated as degrees, and the step takes |cos| and keeps the truncated
            // hundredfold, giving an integer from 0 to 100. That integer goes through the same
            // step once more, and the third pass keeps six digits instead.
            dbnum = ConvertToRadians(dbnum);

            dbnum = Math.Cos(dbnum);

            if (dbnum < 0) dbnum *= -1;

            dbnum *= 100;

            intnum = (int)dbnum;

            dbnum = (double)intnum;

            if (dbnum < 0) dbnum *= -1;

            dbnum = ConvertToRadians(dbnum);

            if (dbnum == 90)
            {
                dbnum--;
            }
            else if (dbnum == 0)
            {
                dbnum++;
            }

            dbnum = Math.Cos(dbnum);

            if (dbnum < 0) dbnum *= -1;

            dbnum *= 100;

            intnum = (int)dbnum;

            dbnum = (double)intnum;

            if (dbnum < 0) dbnum *= -1;

            dbnum = ConvertToRadians(dbnum);

            if (dbnum == 90)
            {
                dbnum--;
            }
            else if (dbnum == 0)
            {
                dbnum++;
            }

            dbnum = Math.Cos(dbnum);

            if (dbnum < 0) dbnum *= -1;

            // The last stage scales by a million, so the truncated result lies between 0 and
            // 1000000.
            dbnum *= 1000000;

            intnum = (int)dbnum;
            dbnum = (double)intnum;

            // A zero result is replaced by the fixed value below, so the method never returns 0.
            if (intnum == 0)
            {
                intnum = 135346;
            }

            PassWord = intnum;

            return PassWord;

        }


        /// <summary>
        /// Converts degrees to radians; for example, 180 becomes π.
        /// </summary>
        private double ConvertToRadians(double angle)
        {
            return (Math.PI / 180) * angle;

        }


        /// <summary>
        /// Stops at the first .lic file whose document yields a valid entry for AppName and returns
        /// true. It never returns false, because every failure ends in an exception carrying the
        /// status lines. After success, the matching file's document stays loaded in
        /// MyLicenseMainElm.
        /// </summary>
        public bool CheckLicense(string LicFolder, string AppName, ref List<string> CurPcStatus)
        {
            CurPcStatus = new List<string>();

            bool isok = false;

            // Directory.GetFiles throws if LicFolder doesn't exist. An empty folder skips the
            // loop, leaves CurPcStatus empty and goes straight to the error.
            string[] LicFiles = Directory.GetFiles(LicFolder, "*.lic");

            foreach (string textfile in LicFiles)
            {
                MyLicenseMainElm = ZipClass.UnZipFileToXElement("MyLicense.xml", textfile, pass);

                // CurPcStatus is replaced for each file, so the error text lists the CPU ID and
                // any expiry dates from the last file tried.
                List<XElement> MyLicElementList = GetValicLicElementList(AppName, out CurPcStatus);

                if (MyLicElementList.Count>0)
                {
                    isok = true;
                    break;
                }

                isok = false;


            }

            if (!isok)
            {
                string errMsg = "Error! No valid license, please contact your dealer and send them the info below:" + Environment.NewLine + " ";

                // When no file was tried, the status list is empty, so the derived CPU ID is added
                // directly. This gives the dealer the same value a MachineID entry must hold.
                if (CurPcStatus.Count != 0)
                {
                    foreach (string strTemp in CurPcStatus)
                    {
                        errMsg += strTemp + Environment.NewLine;
                    }

                }
                else
                {
                    string strCurCpuID = GetFirstCPUID().Trim().ToUpper();
                    errMsg += strCurCpuID + Environment.NewLine;
                }

                throw new Exception(errMsg);
            }

            return isok;


        }

        /// <summary>
        /// Expects a root holding MyAppLic, then an element named AppName, then MachineID elements
        /// with ID and XDate attributes; only the first MyAppLic element is searched. Returns the
        /// matching entries that have not expired. CurPcStatus gets the CPU ID first, then one
        /// expiry line per returned entry. A searched element that lacks the compared attribute
        /// throws NullReferenceException.
        /// </summary>
        public List<XElement> GetValicLicElementList(string AppName, out List<string> CurPcStatus)
        {
            
            CurPcStatus = new List<string>();

            List<XElement> MyLicElementList = new List<XElement>();

            string FirstCpuId = GetFirstCPUID().ToUpper().Trim();
            CurPcStatus.Add("Current CPU ID:" + FirstCpuId.ToUpper().Trim());


            DateTime dtEndDate, dtPopupDate;
            DateTime dtNow = DateTime.Now;
            string CurOldPlugID = "";
            string CurNewPlugID = "";
            string strVer = "";

            // Both checks return an empty list, rather than throwing, when the application has no
            // section.
            if (!(MyLicenseMainElm.Elements("MyAppLic").Any()))
            {
                return MyLicElementList;
            }

            if (!(MyLicenseMainElm.Element("MyAppLic").Elements(AppName).Any()))
            {
                return MyLicElementList;
            }


            List<XElement> MatchedElmList = new List<XElement>();

            if ((CurOldPlugID != "" && CurNewPlugID == "") || (CurOldPlugID != "" && CurNewPlugID != ""))
            {
                var LockIDElm = (from Elm in MyLicenseMainElm.Element("MyAppLic").Element(AppName).Elements("Donggle")
                                 where Elm.Attribute("OldID").Value.Trim().ToUpper() == CurOldPlugID
                                 select Elm);


                if (LockIDElm.Count() != 0)
                {
                    foreach (XElement XeTemp in LockIDElm)
                    {

                        if (XeTemp.Attribute("OldID").Value.ToUpper().Trim() == CurOldPlugID.ToUpper().Trim())
                        {
                            MatchedElmList.Add(XeTemp);
                        }


                    }
                }

            }
            else if (CurOldPlugID == "" && CurNewPlugID != "")
            {
                var LockIDElm = (from Elm in MyLicenseMainElm.Element("MyAppLic").Element(AppName).Elements("Donggle")
                                 where Elm.Attribute("NewID").Value.Trim().ToUpper() == CurNewPlugID
                                 select Elm);


                if (LockIDElm.Count() != 0)
                {
                    foreach (XElement XeTemp in LockIDElm)
                    {

                        if (XeTemp.Attribute("NewID").Value.ToUpper().Trim() == CurNewPlugID.ToUpper().Trim())
                        {
                            MatchedElmList.Add(XeTemp);
                        }


                    }
                }
            }
            else if (CurOldPlugID == "" && CurNewPlugID == "")
            {
                // Matching ignores case and surrounding spaces on the stored ID, because
                // FirstCpuId is already trimmed and uppercased.
                var MachIDElm = (from Elm in MyLicenseMainElm.Element("MyAppLic").Element(AppName).Elements("MachineID")
                                 where Elm.Attribute("ID").Value.Trim().ToUpper() == FirstCpuId
                                 select Elm);

                if (MachIDElm.Count() != 0)
                {
                    foreach (XElement XeTemp in MachIDElm)
                    {

                        if (XeTemp.Attribute("ID").Value.ToUpper().Trim() == FirstCpuId.ToUpper().Trim())
                        {
                            MatchedElmList.Add(XeTemp);
                        }
                    }
                }


            }



            if (MatchedElmList.Count == 0)
            {
                return MyLicElementList;
            }


            // When a version is set, only entries whose Ver attribute matches it, ignoring case,
            // are considered; otherwise every matched entry is.
            if (strVer != "")
            {
                foreach (XElement XeTemp in MatchedElmList)
                {
                    if (XeTemp.Attribute("Ver").Value.ToUpper().Trim() == strVer.ToUpper().Trim())
                    {
                        // XDate must match MM/dd/yyyy, and any other form throws FormatException
                        // out of this method. Because the provider is null, '/' stands for the
                        // current culture's date separator.
                        dtEndDate = DateTime.ParseExact(XeTemp.Attribute("XDate").Value, "MM/dd/yyyy", null);

                        dtPopupDate = dtEndDate;
                        dtPopupDate = dtPopupDate.AddMonths(-1);

                        // The parsed date is midnight at the start of that day, so an entry is
                        // valid only until the day it names begins. Within the month before that,
                        // a warning box appears for each such entry.
                        if ((dtNow <= dtEndDate))
                        {
                            if ((dtNow >= dtPopupDate))
                            {
                                MessageBox.Show(string.Concat("The license for this function is going to expired on " + Environment.NewLine + dtEndDate.ToShortDateString(), " ", dtEndDate.ToShortTimeString(), "!" + Environment.NewLine + "Please contact your sofware reseller!"));
                            }

                            MyLicElementList.Add(XeTemp);
                            CurPcStatus.Add("Expire Date:" + dtEndDate.ToLongDateString());
                        }
                    }

                }


            }
            else
            {
                foreach (XElement XeTemp in MatchedElmList)
                {


                    dtEndDate = DateTime.ParseExact(XeTemp.Attribute("XDate").Value, "MM/dd/yyyy", null);

                    dtPopupDate = dtEndDate;
                    dtPopupDate = dtPopupDate.AddMonths(-1);

                    // Several unexpired entries each add a status line and may each show their own
                    // warning.
                    if (dtNow <= dtEndDate)
                    {
                        if ((dtNow >= dtPopupDate) )
                        {
                            MessageBox.Show(string.Concat("The license for this function is going to expired on " + Environment.NewLine + dtEndDate.ToShortDateString(), " ", dtEndDate.ToShortTimeString(), "!" + Environment.NewLine + "Please contact your sofware reseller!"));
                        }

                        MyLicElementList.Add(XeTemp);
                        CurPcStatus.Add("Expire Date:" + dtEndDate.ToLongDateString());
                    }

                }
            }

            return MyLicElementList;

        }








        /// <summary>
        /// Applies the same expiry rules as GetValicLicElementList, but to the fixed section
        /// MyInspectInterface and with no version filter. The first unexpired match gives true, and
        /// failure shows a message box rather than throwing. MyAppLic and MyInspectInterface must
        /// both exist, since the Element results are dereferenced directly.
        /// </summary>
        public bool IsCPU_ID_And_XDate_OK()
        {

            bool isOk = false;

            string FirstCpuId = GetFirstCPUID();


            FirstCpuId = FirstCpuId.ToUpper();

            FirstCpuId = FirstCpuId.Trim();


            DateTime dtEndDate, dtPopupDate;
            DateTime dtNow = DateTime.Now;

            var IdQ = (from Elm in MyLicenseMainElm.Element("MyAppLic").Element("MyInspectInterface").Elements("MachineID")
                       where Elm.Attribute("ID").Value.Trim().ToUpper() == FirstCpuId
                       select Elm);


            foreach (XElement XeTemp in IdQ)
            {

                dtEndDate = DateTime.ParseExact(XeTemp.Attribute("XDate").Value, "MM/dd/yyyy", null);

                dtPopupDate = dtEndDate;
                dtPopupDate = dtPopupDate.AddMonths(-1);

                if (dtNow <= dtEndDate)
                {
                    if ((dtNow >= dtPopupDate))
                    {
                        MessageBox.Show(string.Concat("The license for this function is going to expired on " + Environment.NewLine + dtEndDate.ToShortDateString(), " ", dtEndDate.ToShortTimeString(), "!" + Environment.NewLine + "Please contact your sofware reseller!"));
                    }

                    isOk = true;
                    break;
                }
                else
                {
                    isOk = false;
                }
            }

            if (!isOk)
            {

                MessageBox.Show("Invalid license, your PC ID is not valid. Please contact your software reseller!");
            }

            return isOk;


        }

        /// <summary>
        /// Reduces the first processor's ID to a decimal string. Each character at position p,
        /// counting from 1, sets total to 2·total + w·5p, where w is the digit's value or a fixed
        /// weight for letters A to F. Other characters add nothing but still advance p. For
        /// example, "12" gives 5 after '1', then 5 + 5 + 20 = 30, so the result is "30".
        /// </summary>
        public string GetFirstCPUID()
        {

            List<string> LstCpuId = GetCPUID();

            // Throws ArgumentOutOfRangeException if WMI reported no processor.
            string CpuId = LstCpuId[0].Trim().ToUpper();

            int Posnum = 1;

            int total = 0;

            foreach (char c in CpuId)
            {
                if (Char.IsDigit(c))
                {
                    // Because total roughly doubles with each character, a long ID passes the int
                    // range and wraps under C#'s default unchecked arithmetic, so the resulting
                    // string can be negative.
                    total = total + (total + (Int32.Parse(c.ToString())) * (Posnum * 5));

                }
                else if (Char.IsLetter(c))
                {
                    switch (c.ToString())
                    {
                        case "A":
                            total = total + (total + 2 * (Posnum * 5));
                            break;
                        case "B":
                            total = total + (total + 6 * (Posnum * 5));
                            break;
                        case "C":
                            total = total + (total + 4 * (Posnum * 5));
                            break;
                        case "D":
                            total = total + (total + 7 * (Posnum * 5));
                            break;
                        case "E":
                            total = total + (total + 2 * (Posnum * 5));
                            break;
                        case "F":
                            total = total + (total + 6 * (Posnum * 5));
                            break;
                        default:
                            break;
                    }

                }

                Posnum++;
            }

            CpuId = total.ToString("0");


            return CpuId;

        }


        /// <summary>
        /// Queries WMI Win32_Processor and returns each instance's ProcessorId as a string, in
        /// enumeration order. GetFirstCPUID uses only the first element.
        /// </summary>
        public List<string> GetCPUID() //get CPUID
        {
            ManagementObjectSearcher searcher;

            ManagementObjectCollection queryCollection;

            List<string> LstCpuId = new List<string>();

            searcher = new ManagementObjectSearcher("Select * From Win32_Processor");

            queryCollection = searcher.Get();

            string pidString = "ProcessorId";

            foreach (ManagementObject m in queryCollection)
            {

                LstCpuId.Add(m[pidString].ToString());

            }

            searcher.Dispose();

            searcher = null;

            return LstCpuId;
        }


    }
}
