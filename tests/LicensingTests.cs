using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace QuavaVex.Tests
{
    /// <summary>
    /// The licensing paths against the stand-in server on 127.0.0.1:5080, which refuses everything:
    /// My account → Login, the Start gate, and the per-mailbox licence consumption.
    /// </summary>
    public class LicensingTests
    {
        /// <summary>
        /// Answers the Activation dialog by typing the account and pressing its Login button (posted, so the
        /// dialogs it opens are answered too), then answers the message it shows and cancels Activation.
        /// </summary>
        static Func<Form, DialogResult> SignIn(string user, string pass) => f =>
        {
            if (f is Activation activation)
            {
                Priv.Get<TextBox>(activation, "textUser").Text = user;
                Priv.Get<TextBox>(activation, "textPass").Text = pass;
                var login = Priv.Get<Button>(activation, "buttonLogin");
                // Posted so the click runs inside Activation's modal loop, where the dialogs it
                // opens reach this same handler; None keeps Activation open.
                activation.BeginInvoke((Action)(() => login.PerformClick()));
                return DialogResult.None;
            }
            // Any other form is the result message: Activation is cancelled so the sign-in call
            // can return.
            foreach (var open in Application.OpenForms.OfType<Activation>().ToList())
                open.DialogResult = DialogResult.Cancel;
            return DialogResult.OK;
        };

        /// <summary>My account → Login, as the user clicks it; returns the dialogs that came up.</summary>
        static System.Collections.Generic.List<string> MyAccountLogin(Form1 form, string user, string pass)
        {
            Priv.Get<Button>(form, "LoginButton").PerformClick();
            var sub = Priv.Get<Button>(form, "SubLoginButton");
            // The sub-button reads "Login" only while there is no session.
            Assert.Equal("Login", sub.Text);
            return Ui.Answering(() => sub.PerformClick(), SignIn(user, pass));
        }

        [Fact]
        public void SignInIsRefusedAndSaysSoAndTheCaptionStaysLogin()
        {
            Workspace.Fresh();
            using (var form = Jobs.Open())
            {
                var seen = MyAccountLogin(form, "someone@example.test", "secret");

                // Exactly the Activation dialog and one result message.
                Assert.Equal(2, seen.Count);
                Assert.StartsWith("Activation: Login", seen[0]);
                Assert.StartsWith("MessageForm: Login failed", seen[1]);
                Assert.Contains("Sign-in refused", seen[1]);
                // A refused sign-in leaves the token empty.
                Assert.Equal("", GlobalApp._authToken);
                Assert.Equal("Login", Priv.Get<Button>(form, "SubLoginButton").Text);
            }
        }

        [Theory]
        [InlineData("   ", "secret")]
        [InlineData("someone@example.test", "")]
        public void SignInWithAnEmptyFieldIsStoppedByTheDialogWithoutAsking(string user, string pass)
        {
            Workspace.Fresh();
            string server = GlobalApp.baseURL;
            // If the dialog sent a request anyway, the message would be "Login failed" rather than
            // the field check.
            GlobalApp.baseURL = "http://127.0.0.1:1/";   // any request would come back as "Login failed"
            try
            {
                using (var form = Jobs.Open())
                {
                    var seen = MyAccountLogin(form, user, pass);

                    Assert.Equal(2, seen.Count);
                    Assert.StartsWith("MessageForm: Login Enter both the user name and the password.", seen[1]);
                    Assert.Equal("", GlobalApp._authToken);
                    Assert.Equal("Login", Priv.Get<Button>(form, "SubLoginButton").Text);
                }
            }
            finally { GlobalApp.baseURL = server; }
        }

        [Theory]
        [InlineData(null, "License consumption refused")]
        [InlineData("http://127.0.0.1:1/", "")]
        public void ConsumingALicenceThatIsRefusedOrUnreachableIsUnsuccessfulNotAnException(string url, string message)
        {
            Workspace.Fresh();
            string server = GlobalApp.baseURL;
            // Null keeps the configured server, so that case gets a refusal instead of a
            // connection failure.
            GlobalApp.baseURL = url ?? server;
            try
            {
                using (var form = new Form1())
                {
                    var response = form.apiLicenseConsume("/api/LicenseConsumption/consume", "mailbox-hash");

                    Assert.False(response.Success);
                    Assert.False(string.IsNullOrEmpty(response.Message));
                    // For the unreachable case the expected text is empty and always contained;
                    // the non-empty check above carries that case.
                    Assert.Contains(message, response.Message);
                }
            }
            finally { GlobalApp.baseURL = server; }
        }

        [Fact]
        public void StartWithoutASessionPassesTheInternetCheckOffersBuyNowThenActivationAndMigratesNothing()
        {
            Workspace.Fresh();
            string source = Jobs.Source("start");
            using (var setup = new Form1())
                Jobs.Save(setup, "Gated", 1, (source, true));

            using (var form = Jobs.Open())
            {
                var grid = Priv.Get<DataGridView>(form, "dataGridView1");
                string before = Cells(grid), stateBefore = Jobs.State("Gated");
                Assert.Contains("Migrate", before);

                var seen = Ui.Answering(() => Priv.Get<Button>(form, "StartButton").PerformClick(),
                    f => f is BuyNow ? DialogResult.OK : DialogResult.Cancel);

                Assert.Equal(2, seen.Count);   // no "Internet required" message before them
                Assert.StartsWith("BuyNow: Connect to licensing server", seen[0]);
                Assert.StartsWith("Activation: Login", seen[1]);
                // Nothing may have started or changed: no running job, Start still shown, grid and
                // stored state as before.
                Assert.False(GlobalApp.isjobRunning);
                Assert.True(Priv.Get<Button>(form, "StartButton").Visible);
                Assert.Equal(before, Cells(grid));
                Assert.Equal(stateBefore, Jobs.State("Gated"));
            }
        }

        /// <summary>
        /// One string of every cell, joined with "|", so before and after compare in a single
        /// assert.
        /// </summary>
        static string Cells(DataGridView grid) =>
            string.Join("|", grid.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => c.Value?.ToString()));

    }
}
