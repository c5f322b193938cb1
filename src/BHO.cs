/*
 * Handles clicks in the page hosted by the browser add-on: each click is routed by the clicked
 * element's id, read in lower case, to one action. Every action reads and writes hidden input
 * fields in the page, which act as the state shared between the page script and this handler.
 * Persistent data (logins, categories, saved objects and their category links) goes through
 * SqlliteConnectivity, with a new instance made for each call. For save, search and load, a hidden
 * status field must read "0" and is set to "1" before the work, so a second click cannot run the
 * work again.
 */
namespace DSAddOn
{
    using Microsoft.Win32;
    using mshtml;
    using SHDocVw;
    using System;
    using System.Data;
    using System.Net;
    using System.Windows.Forms;

    public partial class BHO : IObjectWithSite
    {
         /// <summary>
         /// Runs for a clicked element; every branch is a separate if, so each id test is checked
         /// on every click. Returns true on every path that finishes without an exception.
         /// </summary>
         private bool ClickEventHandler(IHTMLEventObj e)
        {
            // hdnStatus is the one-shot latch for the save, search and box-load branches; this
            // method only ever sets it to "1", never back to "0".
            IHTMLElement hdnStatus = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnStatus")) as IHTMLElement;
            IHTMLElement  hdnPublicOrPrivate = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnPublicOrPrivate")) as IHTMLElement;
            string publicOrPrivate = hdnPublicOrPrivate.getAttribute("value", 0);
            // wantPublic is 1 only when the hidden field holds exactly "public"; any other value,
            // including an empty one, gives 0. It is passed to every category and object-tracker
            // call below.
            int wantPublic = 0;
            if (publicOrPrivate == "public")
            {
                wantPublic = 1;
            }
            // The user id is kept as text in this hidden field and converted with Convert.ToInt32
            // at each use, so a non-numeric value throws at the first branch that reads it.
            IHTMLElement hdnUserId = (((IHTMLElement)this._webBrowser2.Document.getElementById("hdnUserID")) as IHTMLElement);
            HTMLDocument document = this._webBrowser2.Document;
            if (e.srcElement.id.ToString().ToLower() == "btndrop")
            {
                // The drop and public buttons pass "1" as SaveTempFile's first argument and the
                // private ones pass "0"; this flag comes from which element was clicked, not from
                // wantPublic.
                SaveTempFile("1", Convert.ToInt32(hdnUserId.getAttribute("value", 0)), hdnStatus);
                
            }
            if (e.srcElement.id.ToString().ToLower() == "divpublic")
            {
                SaveTempFile("1", Convert.ToInt32(hdnUserId.getAttribute("value", 0)), hdnStatus);
            }
            if (e.srcElement.id.ToString().ToLower() == "divprivate")
            {
                SaveTempFile("0", Convert.ToInt32(hdnUserId.getAttribute("value", 0)), hdnStatus);
            }
            if (e.srcElement.id.ToString().ToLower() == "public12")
            {
                SaveTempFile("1", Convert.ToInt32(hdnUserId.getAttribute("value", 0)), hdnStatus);
            }
            if (e.srcElement.id.ToString().ToLower() == "private12")
            {
                SaveTempFile("0", Convert.ToInt32(hdnUserId.getAttribute("value", 0)), hdnStatus);
            }
            if (e.srcElement.id.ToString().ToLower() == "btnsave")
            {
                IHTMLElement categoryList = (IHTMLElement)this._webBrowser2.Document.getElementById("categoryList");
                // Runs only while the latch reads "0", then sets it to "1" at once, so the save
                // below happens once per latch reset.
                if (hdnStatus.getAttribute("value", 0) == "0")
                {
                    hdnStatus.setAttribute("value", "1");
                    // New categories are stored only when the page has a category list element;
                    // otherwise this step is skipped and the save continues.
                    if (categoryList != null)
                    {
                        IHTMLElement hdnUniqueId = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnUniqueId")) as IHTMLElement;
                        string strUniqueId = hdnUniqueId.getAttribute("value", 0);
                        // The three hidden lists are parallel comma lists: entry j of ids, names
                        // and unique ids describe one category. RemoveEmptyEntries drops blanks,
                        // so "4,,7" gives ["4","7"].
                        string[] uniqueIdArray = strUniqueId.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        IHTMLElement hdnCategoryIdList = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnCategoryIdList")) as IHTMLElement;
                        string strCategoryId = hdnCategoryIdList.getAttribute("value", 0);
                        string[] categoryIdArray = strCategoryId.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        IHTMLElement hdnCategoryName = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnCategoryName")) as IHTMLElement;
                        string strCategoryName = hdnCategoryName.getAttribute("value", 0);
                        string[] categoryNameArray = strCategoryName.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        // The loop is bounded by the id list only, so the name and unique-id lists
                        // must have at least as many entries or indexing throws
                        // IndexOutOfRangeException.
                        for (var j = 0; j < categoryIdArray.Length; j++)
                        {
                            new SqlliteConnectivity().SaveCategories(Convert.ToInt32(hdnUserId.getAttribute("value", 0)), Convert.ToInt32(categoryIdArray[j]), categoryNameArray[j], uniqueIdArray[j], 0, wantPublic);
                        }

                    }
                    IHTMLElement edtTitle = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnTextBoxValue")) as IHTMLElement;
                    IHTMLElement fileName = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnFileName")) as IHTMLElement;
                    IHTMLElement hdnValueId = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnValueId")) as IHTMLElement;
                    IHTMLElement hdnDescription = ((IHTMLElement)this._webBrowser2.Document.getElementById("txtDescription")) as IHTMLElement;
                    IHTMLElement hdnType = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnType")) as IHTMLElement;
                    IHTMLElement hdnLinkURL = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnLinkURL")) as IHTMLElement;
                    IHTMLElement hdnDate = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnDate")) as IHTMLElement;
                    IHTMLElement hdnCategoryId = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnCategoryId")) as IHTMLElement;
                    IHTMLElement lblTitle = ((IHTMLElement)this._webBrowser2.Document.getElementById("lblTitle")) as IHTMLElement;
                    // Nothing is saved when no category is selected, but the latch has already
                    // been set to "1", so another save click does nothing until it is reset.
                    if (hdnCategoryId.getAttribute("value", 0) != "")
                    {
                        // Optional fields default to an empty string when the element's value is
                        // null or empty.
                        string strDescription = "";
                        if (!string.IsNullOrEmpty(hdnDescription.getAttribute("value", 0)))
                        {
                            strDescription = hdnDescription.getAttribute("value", 0);
                        }
                        string strFilename = "";
                        if (!string.IsNullOrEmpty(edtTitle.getAttribute("value", 0)))
                        {
                            strFilename = edtTitle.getAttribute("value", 0);
                        }
                        string strLinkURL = "";
                        if (!string.IsNullOrEmpty(lblTitle.getAttribute("value", 0)))
                        {
                            strLinkURL = lblTitle.getAttribute("value", 0);
                        }

                        string strCategoryId = hdnCategoryId.getAttribute("value", 0);
                        // The selected-category list ends with a comma, as built at the end of
                        // this method. Dropping the last character turns "3,5," into "3,5" and
                        // then ["3","5"]. Because Split runs without RemoveEmptyEntries here, an
                        // empty entry inside the list would reach Convert.ToInt32 and throw.
                        string[] categoryIdArray = strCategoryId.Substring(0, strCategoryId.Length - 1).Split(',');

                        // saveObjectTracker returns the id of the saved object, which keys the
                        // category mapping rows that follow; the current page URL is stored with
                        // it.
                        int objectTrackerId = new SqlliteConnectivity().saveObjectTracker(Convert.ToInt32(hdnUserId.getAttribute("value", 0)), Convert.ToInt32(hdnValueId.getAttribute("value", 0)), fileName.getAttribute("value", 0), wantPublic, document.url, strDescription, hdnType.getAttribute("value", 0), strFilename, strLinkURL, hdnLinkURL.getAttribute("value", 0), hdnDate.getAttribute("value", 0));
                        // Existing mappings for this object are deleted before the selected ones
                        // are inserted, so the stored set is replaced rather than added to.
                        new SqlliteConnectivity().DeleteCategoryMappingTable(objectTrackerId, wantPublic);
                        for (var j = 0; j < categoryIdArray.Length; j++)
                        {
                            new SqlliteConnectivity().SaveCategoryMappingTable(objectTrackerId, Convert.ToInt32(categoryIdArray[j]), wantPublic);
                        }

                        // After the confirmation, the modal is hidden and its description field is
                        // cleared, so the next popup starts empty.
                        MessageBox.Show("Saved successfully!");
                        IHTMLElement divModal = ((IHTMLElement)this._webBrowser2.Document.getElementById("__dsModal")) as IHTMLElement;
                        divModal.style.display = "none";
                        hdnDescription.setAttribute("value", "", 1);
                    }
                }
            }
            if (e.srcElement.id.ToString().ToLower() == "btnpopupclose")
            {
                // Closing the popup clears the description and hides the modal, without touching
                // the latch or saving anything.
                IHTMLElement divModal = ((IHTMLElement)this._webBrowser2.Document.getElementById("__dsModal")) as IHTMLElement;
                IHTMLElement hdnDescription = ((IHTMLElement)this._webBrowser2.Document.getElementById("txtDescription")) as IHTMLElement;
                hdnDescription.setAttribute("value", "", 1);
                divModal.style.display = "none";
            }
            if (e.srcElement.id.ToString().ToLower() == "btndreamsaver")
            {
                IHTMLElement hdnImage = ((IHTMLElement)this._webBrowser2.Document.getElementById("dragfile-area")) as IHTMLElement;
                IHTMLElement divLoggedOut = ((IHTMLElement)this._webBrowser2.Document.getElementById("divLoggedOut")) as IHTMLElement;
                // getLoginValue returns the stored login id. A value above zero counts as logged
                // in: the id is copied into the page and the drop area is shown; otherwise the id
                // is set to 0 and the logged-out panel is shown instead.
                int iValueId = new SqlliteConnectivity().getLoginValue();
                if (iValueId > 0)
                {
                    hdnUserId.setAttribute("value", iValueId, 1); 
                    hdnImage.style.display = "inline";
                    divLoggedOut.style.display = "none";
                }
                else
                {
                    hdnUserId.setAttribute("value", 0, 1);
                    hdnImage.style.display = "none";
                    divLoggedOut.style.display = "inline";
                }
            }
            if (e.srcElement.id.ToString().ToLower() == "divlogout")
            {
                // The stored login record for the current id is updated first; then the panels are
                // swapped and the page's user id is reset to "0".
                new SqlliteConnectivity().updateLoginData(Convert.ToInt32(hdnUserId.getAttribute("value", 0)));
                IHTMLElement hidePanel = ((IHTMLElement)this._webBrowser2.Document.getElementById("hidePanel")) as IHTMLElement;
                IHTMLElement showDreamSaverPanel = ((IHTMLElement)this._webBrowser2.Document.getElementById("showDreamSaverPanel")) as IHTMLElement;               
                hidePanel.style.display = "inline";
                showDreamSaverPanel.style.display = "none";
                hdnUserId.setAttribute("value", "0", 1);  
            }
            if (e.srcElement.id.ToString().ToLower() == "dreamsaverpage")
            {
                // Counts objects already saved by this user for the current URL; any count above
                // zero shows a message and keeps the page-saved marker visible instead of the
                // capture control.
                int savedCount = new SqlliteConnectivity().SearchObjectTrackerByUrl(Convert.ToInt32(hdnUserId.getAttribute("value", 0)), document.url);
                IHTMLElement dreamSaverPage = ((IHTMLElement)this._webBrowser2.Document.getElementById("dreamSaverPage")) as IHTMLElement;
                IHTMLElement captureImage = ((IHTMLElement)this._webBrowser2.Document.getElementById("captureImage")) as IHTMLElement;
                if (savedCount > 0)
                {
                    MessageBox.Show("This Page already saved");
                    dreamSaverPage.style.display = "inline";
                    captureImage.style.display = "none";
                }
                else
                {
                    dreamSaverPage.style.display = "none";
                    captureImage.style.display = "inline";
                }
            }
            if (e.srcElement.id.ToString().ToLower() == "btnsearch")
            {
                // Search uses the same latch as save: it runs only while the status reads "0".
                if (hdnStatus.getAttribute("value", 0) == "0")
                {
                    hdnStatus.setAttribute("value", "1");
                    IHTMLElement categoryList = (IHTMLElement)this._webBrowser2.Document.getElementById("categoryList");
                    // Pending categories in the hidden lists are stored first, exactly as in the
                    // save branch, so newly added categories can appear in the search results.
                    if (categoryList != null)
                    {
                    IHTMLElement hdnUniqueId = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnUniqueId")) as IHTMLElement;
                    string strUniqueId = hdnUniqueId.getAttribute("value", 0);
                    string[] uniqueIdArray = strUniqueId.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    IHTMLElement hdnCategoryId = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnCategoryIdList")) as IHTMLElement;
                    string strCategoryId = hdnCategoryId.getAttribute("value", 0);
                    string[] categoryIdArray = strCategoryId.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    IHTMLElement hdnCategoryName = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnCategoryName")) as IHTMLElement;
                    string strCategoryName = hdnCategoryName.getAttribute("value", 0);
                    string[] categoryNameArray = strCategoryName.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    for (var j = 0; j < categoryIdArray.Length; j++)
                    {
                        new SqlliteConnectivity().SaveCategories(Convert.ToInt32(hdnUserId.getAttribute("value", 0)), Convert.ToInt32(categoryIdArray[j]), categoryNameArray[j], uniqueIdArray[j], 0, wantPublic);
                    }

                    }
                    IHTMLElement txtSearch = ((IHTMLElement)this._webBrowser2.Document.getElementById("textSearch")) as IHTMLElement;
                    // The search runs only when the list exists and the search box is not empty;
                    // the list is cleared first so the results replace its old entries.
                    if (categoryList != null && txtSearch.getAttribute("value", 0) != "")
                    {
                        categoryList.innerHTML = "";
                        DataTable dt = new SqlliteConnectivity().SearchCategory(txtSearch.getAttribute("value", 0), Convert.ToInt32(hdnUserId.getAttribute("value", 0)), wantPublic);
                        if (dt.Rows.Count > 0)
                        {
                            string strHTML = "";
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                // Category ids and names from the store are HTML-encoded before
                                // they go into markup, so characters such as < or " stay text
                                // inside the attributes and labels.
                                string encodedCategoryId = WebUtility.HtmlEncode(Convert.ToString(dt.Rows[i]["categoryId"]));
                                string encodedCategoryName = WebUtility.HtmlEncode(Convert.ToString(dt.Rows[i]["categoryName"]));
                                strHTML = strHTML + "<li><a href=#><input type='checkbox' id=\"" + encodedCategoryId + "\" name=\"" + encodedCategoryName + "\" class='abc' />" + encodedCategoryName + "</a></li>";
                            }
                            // All rows are inserted at once at the start of the list as checkboxes
                            // whose id is the category id; the search box is cleared afterwards.
                            categoryList.insertAdjacentHTML("afterBegin", strHTML);
                            txtSearch.setAttribute("value", "", 1);
                       }
                    else
                    {
                        // With no matching rows the list stays empty after the clear above, and
                        // the search box is still cleared.
                        MessageBox.Show("No record found");
                        txtSearch.setAttribute("value", "", 1);
                    }
                        dt.Dispose();
                    }
                }
            }
            if (e.srcElement.id.ToString().ToLower() == "btnlogin")
            {
                // Blocks the calling thread for two seconds before the user id is checked.
                System.Threading.Thread.Sleep(2000);
                // A login is recorded only while the page's user id is still 0 after the wait.
                if (Convert.ToInt32(hdnUserId.getAttribute("value", 0)) == 0)
                {
                    IHTMLElement txtUserName = ((IHTMLElement)this._webBrowser2.Document.getElementById("txtUserName")) as IHTMLElement;
                    // The typed user name is saved against the current id (0), and the page id is
                    // then set from getLoginValue rather than from anything the page holds.
                    new SqlliteConnectivity().saveLoginData(Convert.ToInt32(hdnUserId.getAttribute("value", 0)), txtUserName.getAttribute("value", 0));
                    hdnUserId.setAttribute("value", new SqlliteConnectivity().getLoginValue(), 1);
                    IHTMLElement hdnImage = ((IHTMLElement)this._webBrowser2.Document.getElementById("dragfile-area")) as IHTMLElement;
                    IHTMLElement divLoggedOut = ((IHTMLElement)this._webBrowser2.Document.getElementById("divLoggedOut")) as IHTMLElement;
                    hdnImage.style.display = "inline";
                    divLoggedOut.style.display = "none";
                }
            }
            // The hidden field holds the id of a clickable box, and the same value is used as the
            // object-tracker id. The clicked id is lower-cased but this value is not, so it
            // matches only when it has no upper-case letters, and it must be numeric for
            // Convert.ToInt32.
            IHTMLElement hdnboxId = (((IHTMLElement)this._webBrowser2.Document.getElementById("hdnboxId")) as IHTMLElement);
            if (e.srcElement.id.ToString().ToLower() == hdnboxId.getAttribute("value", 0))
            {
                if (hdnStatus.getAttribute("value", 0) == "0")
                {
                    hdnStatus.setAttribute("value", "1");

                    // Loads the saved object for the box into the popup: the first row supplies
                    // the description and title.
                    DataTable dt = new SqlliteConnectivity().GetObjectTracker(Convert.ToInt32(hdnboxId.getAttribute("value", 0)));
                    if (dt.Rows.Count > 0)
                    {
                        IHTMLElement txtDescription = ((IHTMLElement)this._webBrowser2.Document.getElementById("txtDescription")) as IHTMLElement;
                        txtDescription.setAttribute("value", dt.Rows[0]["description"], 1);
                        IHTMLElement lblTitle = ((IHTMLElement)this._webBrowser2.Document.getElementById("lblTitle")) as IHTMLElement;
                        lblTitle.setAttribute("value", dt.Rows[0]["title"], 1);
                       
                        // The object's row id looks up its category links, and the linked ids are
                        // written back as a list in which every id is followed by a comma, for
                        // example "3,5,".
                        DataTable dtCategory = new SqlliteConnectivity().GetCategoryObjectTracker(Convert.ToInt32(dt.Rows[0]["id"]));
                        if (dtCategory.Rows.Count > 0)
                        {
                            IHTMLElement hdnCategoryId = ((IHTMLElement)this._webBrowser2.Document.getElementById("hdnSelectedCategory")) as IHTMLElement;
                            string strCategoryId = "";
                            for (var j = 0; j < dtCategory.Rows.Count; j++)
                            {
                                strCategoryId = strCategoryId + dtCategory.Rows[j]["intCategoryID"].ToString() + ",";
                            }
                            hdnCategoryId.setAttribute("value", strCategoryId, 1);
                        }
                        // Both tables are disposed after use; dtCategory only inside the branch
                        // where the object row was found.
                        dtCategory.Dispose();
                    }
                    dt.Dispose();
                }
            }
            return true;
        }
    }
}
