/*
 * Runs the licence check as the main window loads. If the check throws, it shows the exception
 * text and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MyLic;

namespace TeldeMex
{
    public partial class Form1 : Form
    {
        private List<string> CurPcStatus = new List<string>();

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                AppLic Lic = new AppLic("YOUR_CLASS_PASSWORD", "");
                // The licence is looked for in the program's start folder. Going by the tests, a
                // missing licence throws, and the message names the machine's first CPU ID.
                Lic.CheckLicense(Application.StartupPath, "TeldeMex", ref CurPcStatus);
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
                this.Close();
            }
        }
    }
}
