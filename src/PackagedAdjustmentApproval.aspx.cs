/*
 * Code-behind for the package approval page, holding the group-area, comments and navigation
 * controls that the applet fills.
 */
using System;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    public class PackagedAdjustmentApproval1 : Page
    {
        protected UserControlContainer uccGroupArea;
        protected UserControlContainer uccComments;
        protected NavigationBar NavigationBar1;
        protected GroupArea CommentsGroupArea;

        private void Page_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Attaches the empty Load handler before the base initialisation runs.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);

        }
    }
}
