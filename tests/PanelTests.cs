/*
 * Drives the add-on end to end. Each test wipes the database and temp file, registers the BHO,
 * starts a WebBrowser with it and opens a generated page, so the panel is in place before the test
 * body runs. Helpers type into elements by id, read values and styles back as attributes, and
 * click while collecting the texts of any message boxes the click opens. Assertions check panel
 * fields, styles, those texts and the database through SqlliteConnectivity.
 */
namespace DSAddOn.Tests
{
    using iexplore;
    using Microsoft.Data.Sqlite;
    using Microsoft.Win32;
    using mshtml;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using WebBrowser = SHDocVw.WebBrowser;
    using Xunit;

    // One collection: the tests share the add-on's database and temp file, and each starts them anew.
    [Collection("DSAddOn")]
    public class PanelTests
    {
        /// <summary>
        /// This is RegisterBHO's key for BHO's GUID, in lowercase inside braces as the "B" format
        /// writes it.
        /// </summary>
        private const string BHOKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\{6c3a1b52-8e0d-4f7a-9b21-3d5e7c9a4f10}";
        private readonly WebBrowser browser;
        /// <summary>
        /// Holds the texts of the message boxes closed by Click, in the order they appeared.
        /// </summary>
        private readonly List<string> messages = new List<string>();

        public PanelTests()
        {
            // Pooled connections can keep the database file open, which would make the delete
            // fail.
            SqliteConnection.ClearAllPools();
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DSAddOn", "DSAddOn.db"));
            File.Delete(Path.Combine(Path.GetTempPath(), "DSAddOn.txt"));
            // Registration must come before Start, which creates only the classes listed under the
            // key.
            Program.Register(typeof(BHO).Assembly, false);
            browser = Program.Start(typeof(BHO).Assembly);
            Go("page");
        }

        private void Go(string name)
        {
            string page = Path.Combine(Path.GetTempPath(), "dsaddon-" + name + ".html");
            // The div with id 42 serves as a saved item's box, matching the valueId 42 that
            // SaveItem uses.
            File.WriteAllText(page, "<html><body><p id=\"own\">" + name + "</p><div id=\"42\">item</div></body></html>");
            browser.Navigate(page);
        }

        private string Value(string id) => browser.Document.getElementById(id).getAttribute("value");

        private string Display(string id) => browser.Document.getElementById(id).getAttribute("style");

        private void Type(string id, string text) => browser.Document.getElementById(id).setAttribute("value", text);

        // Clicks like a user; a message box that the click shows is read and closed.
        private void Click(string id)
        {
            // A Windows Forms timer ticks only while a message loop runs, such as that of a modal
            // box the click shows. Each tick records the form's private msgbox_text and closes the
            // form so the click can return.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        form.Close();
                    }
                };
                timer.Start();
                browser.Document.getElementById(id).click();
            }
        }

        private void LogIn(string userName)
        {
            Type("txtUserName", userName);
            Click("btnLogin");
            Click("btnDreamSaver");
        }

        /// <summary>
        /// The three lists are comma-terminated and matched by position, so id 1 goes with Travel
        /// and u1.
        /// </summary>
        private void Categories(string ids, string names, string uniqueIds)
        {
            Type("hdnCategoryIdList", ids);
            Type("hdnCategoryName", names);
            Type("hdnUniqueId", uniqueIds);
        }

        /// <summary>
        /// categoryIds is the selection to link, comma-terminated like "1,2,".
        /// </summary>
        private void SaveItem(string description, string categoryIds)
        {
            Categories("1,2,", "Travel,Food,", "u1,u2,");
            Type("hdnValueId", "42");
            Type("lblTitle", "Holiday");
            Type("txtDescription", description);
            Type("hdnCategoryId", categoryIds);
            Click("btnSave");
        }

        private void Search(string text)
        {
            Type("textSearch", text);
            Click("btnSearch");
        }

        [Fact]
        public void Job1_RegisterAddsTheKeyAndUnregisterRemovesIt()
        {
            // The constructor has already registered, so this checks removal and then re-adding.
            Program.Register(typeof(BHO).Assembly, true);
            Assert.Null(Registry.LocalMachine.OpenSubKey(BHOKey));
            Program.Register(typeof(BHO).Assembly, false);
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(BHOKey));
        }

        [Fact]
        public void Job2_EveryPageGetsThePanelAndItsClicksReachTheHandler()
        {
            // A second page gets its own panel beside its own content, and with no temp file the
            // choice is private.
            Go("next");
            Assert.NotNull(browser.Document.getElementById("own"));
            Assert.Equal("private", Value("hdnPublicOrPrivate"));
            Click("btnDreamSaver");
            Assert.Equal("display: inline", Display("divLoggedOut"));
        }

        [Fact]
        public void Job3_OpenThePanelShowsLoggedInOrOut()
        {
            Click("btnDreamSaver");
            // "0" means logged out; the first name to log in gets Login id 1.
            Assert.Equal("0", Value("hdnUserID"));
            Assert.Equal("display: none", Display("dragfile-area"));
            LogIn("anna");
            Assert.Equal("1", Value("hdnUserID"));
            Assert.Equal("display: inline", Display("dragfile-area"));
            Assert.Equal("display: none", Display("divLoggedOut"));
        }

        [Fact]
        public void Job4_LogInKeepsOneRowForEachName()
        {
            Type("txtUserName", "anna");
            Click("btnLogin");
            Assert.Equal("1", Value("hdnUserID"));
            Assert.Equal("display: inline", Display("dragfile-area"));
            Assert.Equal("display: none", Display("divLoggedOut"));
            Assert.Equal(1, new SqlliteConnectivity().getLoginValue());
            // With new pages between logins, a new name gets the next id and a known name gets its
            // old one.
            Go("next");
            Type("txtUserName", "bob");
            Click("btnLogin");
            Assert.Equal(2, new SqlliteConnectivity().getLoginValue());
            Go("last");
            Type("txtUserName", "anna");
            Click("btnLogin");
            Assert.Equal(1, new SqlliteConnectivity().getLoginValue());
        }

        [Fact]
        public void Job5_LogOut()
        {
            LogIn("anna");
            // Logging out clears the Login flag, so no id is flagged.
            Click("divLogout");
            Assert.Equal("display: inline", Display("hidePanel"));
            Assert.Equal("display: none", Display("showDreamSaverPanel"));
            Assert.Equal("0", Value("hdnUserID"));
            Assert.Equal(0, new SqlliteConnectivity().getLoginValue());
        }

        [Fact]
        public void Job6_CheckThisPageTellsWhetherItIsSaved()
        {
            LogIn("anna");
            Click("dreamSaverPage");
            Assert.Equal("display: inline", Display("captureImage"));
            SaveItem("notes", "1,");
            // Once the page is saved, the same check shows the already-saved message instead of
            // captureImage.
            Click("dreamSaverPage");
            Assert.Equal("display: inline", Display("dreamSaverPage"));
            Assert.Equal(new[] { "Saved successfully!", "This Page already saved" }, messages);
        }

        [Fact]
        public void Job7_ThePublicOrPrivateChoiceReachesTheNextPageAndRearmsTheStatus()
        {
            // Setting the status to "1" first shows that the divPublic click resets it to "0"; the
            // choice then reaches the next page through the temp file.
            Type("hdnStatus", "1");
            Click("divPublic");
            Assert.Equal("0", Value("hdnStatus"));
            Go("next");
            Assert.Equal("public", Value("hdnPublicOrPrivate"));
            Click("private12");
            Go("last");
            Assert.Equal("private", Value("hdnPublicOrPrivate"));
        }

        [Fact]
        public void Job8_SearchListsTheMatchingCategories()
        {
            LogIn("anna");
            Categories("1,2,", "Travel,Food,", "u1,u2,");
            // A substring search for "rav" finds Travel only, and the search box is emptied
            // afterwards.
            Search("rav");
            Assert.Equal("Travel", browser.Document.getElementById("1").getAttribute("name"));
            Assert.Null(browser.Document.getElementById("2"));
            Assert.Equal("", Value("textSearch"));
            Click("btnDrop");
            Categories("", "", "");
            Search("Foo");
            Assert.Equal("Food", browser.Document.getElementById("2").getAttribute("name"));
        }

        [Fact]
        public void Job9_SaveStoresTheItemWithItsCategories()
        {
            LogIn("anna");
            // Opens the modal by hand so the test can see the save close it.
            browser.Document.getElementById("__dsModal").setAttribute("style", "display: inline");
            SaveItem("notes", "1,2,");
            Assert.Equal(new[] { "Saved successfully!" }, messages);
            Assert.Equal("display: none", Display("__dsModal"));
            Assert.Equal("", Value("txtDescription"));
            // "anna" is user 1, and the saved URL is the page's absolute file URI.
            Assert.Equal(1, new SqlliteConnectivity().SearchObjectTrackerByUrl(1, browser.Document.url));
            Click("btnDrop");
            Categories("", "", "");
            Type("hdnCategoryId", "2,");
            Click("btnSave");
            Assert.Equal(2, messages.Count);
        }

        [Fact]
        public void Job10_ClosePopup()
        {
            browser.Document.getElementById("__dsModal").setAttribute("style", "display: inline");
            Type("txtDescription", "draft");
            Click("btnPopupClose");
            Assert.Equal("", Value("txtDescription"));
            Assert.Equal("display: none", Display("__dsModal"));
        }

        [Fact]
        public void Job11_OpenASavedItem()
        {
            LogIn("anna");
            SaveItem("notes", "1,2,");
            Go("next");
            // hdnboxId names the item that the click on the box should load.
            Type("hdnboxId", "42");
            Click("42");
            Assert.Equal("notes", Value("txtDescription"));
            Assert.Equal("Holiday", Value("lblTitle"));
            Assert.Equal("1,2,", Value("hdnSelectedCategory"));
        }

        [Fact]
        public void AUniqueIdIsStoredOnce()
        {
            LogIn("anna");
            Categories("1,", "Travel,", "u1,");
            Search("Tra");
            Click("btnDrop");
            // The same uniqueId u1 under a new name leaves the row as Travel, so "Tra" matches
            // once.
            Categories("1,", "Trains,", "u1,");
            Search("Tra");
            Assert.Equal(1, new SqlliteConnectivity().SearchCategory("Tra", 1, 0).Rows.Count);
        }

        [Fact]
        public void SavingAgainReplacesTheCategoriesAndKeepsApostrophes()
        {
            LogIn("anna");
            SaveItem("notes", "1,2,");
            Click("btnDrop");
            // The apostrophe survives because the values go in as parameters, and the new
            // selection "2," replaces "1,2,".
            SaveItem("it's mine", "2,");
            Go("next");
            Type("hdnboxId", "42");
            Click("42");
            Assert.Equal("it's mine", Value("txtDescription"));
            Assert.Equal("2,", Value("hdnSelectedCategory"));
        }

        [Fact]
        public void SearchSeesOnlyThatUsersCategoriesOfThatVisibility()
        {
            LogIn("anna");
            Categories("1,", "Travel,", "u1,");
            Search("Tra");
            Assert.NotNull(browser.Document.getElementById("1"));
            // Switching to public hides the private category; "bob", user 2, does not see "anna"'s
            // categories either.
            Type("hdnPublicOrPrivate", "public");
            Click("btnDrop");
            Search("Tra");
            Assert.Null(browser.Document.getElementById("1"));
            Go("next");
            LogIn("bob");
            Categories("2,", "Food,", "u2,");
            Search("Tra");
            Assert.Equal(new[] { "No record found", "No record found" }, messages);
        }

        [Fact]
        public void ASecondSaveWaitsUntilTheStatusIsRearmed()
        {
            LogIn("anna");
            SaveItem("notes", "1,");
            // Without re-arming, the second save shows no message; the divPrivate click re-arms
            // it.
            SaveItem("other", "1,");
            Assert.Single(messages);
            Click("divPrivate");
            SaveItem("other", "1,");
            Assert.Equal(2, messages.Count);
        }
    }
}
