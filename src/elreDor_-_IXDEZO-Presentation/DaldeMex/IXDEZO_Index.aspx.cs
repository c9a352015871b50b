using Microsoft.Office.Interop.Access.Dao;
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Drawing;


namespace DaldeMex
{
    public partial class IXDEZO_Index : System.Web.UI.Page
    {
        private string sPreviousRowGroup = string.Empty;
        /// <summary>
        /// Offset added to RowIndex when inserting group header rows. It starts at 1 for the grid
        /// header row and grows by one per inserted row, because each insert shifts later rows
        /// down.
        /// </summary>
        private Int32 iGroupHeaderIndex = 1;
        private string machineType = string.Empty; // The query string param
        private string searchWord = "";
        /// <summary>
        /// Caps every keyword Split. Past 49 separators, the last element keeps the rest of the
        /// string unsplit.
        /// </summary>
        private const int maxKeywordCount = 50;
        private string[] keywordsChecked = new string[maxKeywordCount];
        private string[] keywordsAll = new string[maxKeywordCount];
        private bool onNewTopic = false; // Used to track when new machine is selected


        protected void Page_Load(object sender, EventArgs e)
        {
            // Must run first: it also clears hidSourceID for the next round trip.
            string PostBackControlName = GetPostBackControlName();

            // Clear non-movie files from temporary directory
            string path = Server.MapPath("/Temp");
            DirectoryInfo di = new DirectoryInfo(path);

            foreach (FileInfo file in di.GetFiles())
            {
                if (!file.Name.EndsWith(".txt") && !IsAnMovieFile(file.Name))
                {
                    file.Delete();
                }
            }

            // Get the two parameters for machineType: fromSelect and fromSession
            GetAndPersist("MachineType", out machineType, "Mill");

            // Contains also matches unique IDs that carry a naming-container prefix.
            if(PostBackControlName.Contains("cmdClearSearchText"))
            {
                ClearSearchTextState();
            }


            // The clear runs before this, so ProcessSearchTextState saves the emptied text box and
            // the clear survives the postback.
            if (IsPostBack)
            {
                ProcessSearchTextState();
                ProcessCheckListState();
            }

            if (!IsPostBack)
            {
                RestoreSearchTextState();
                RestoreCheckListState();
            }

            // Always populate Topiclist
            PopulateTopicList();

            // Set the focus back to the TextBox so the user can keep typing text without refocus
            txtSearchText.Focus();

        }

        private void RestoreSearchTextState()
        {
            // Get the two parameters for searchWord: fromSelect and fromSession
            GetAndPersist("SearchWord", out searchWord, "");
            txtSearchText.Text = searchWord;
        }

        private void ProcessSearchTextState()
        {
            // Save searchWord
            searchWord = txtSearchText.Text;
            SetAndPersist("SearchWord", searchWord);
        }
        private void ClearSearchTextState()
        {
            // Clear searchWord
            searchWord = "";
            SetAndPersist("SearchWord", "");
            txtSearchText.Text = "";
        }

        private void RestoreCheckListState()
        {

            string checkKeyWordString = "";

            // Get the previous list of keywords from the Session Cache, or else empty if none
            string oldKeywords = GetPersisted("KeyWords");
            bool blankFind = false;

            // Retreive the show all checkbox state from the Session Cache
            object keywordShowAll = Session["keywordShowAll"];
            if (keywordShowAll != null)
            {
                blankFind = (bool)keywordShowAll;
            }

            // Set the checkbox
            chkShowAllTopics.Checked = blankFind;

            // Get the two parameters for KeyWords: fromSelect and fromSession
            string keyWordString = string.Empty;
            GetAndPersist("KeyWords", out keyWordString, "");

            // If its not the same as before, user selected around a new machine
            onNewTopic = !(keyWordString.Equals(oldKeywords));
            
            // Clear the old out
            Array.Clear(keywordsAll, 0 , keywordsAll.Length);

            // Get the _All_ keywords
            if ((keyWordString != null) && (keyWordString.Length > 0))
            {
                // Empty entries are dropped, so "a||b|" gives ["a","b"]. With an empty string the
                // cleared array stays, and its nulls are skipped at the add below.
                keywordsAll = keyWordString.Split(new string[] { "|" }, maxKeywordCount, StringSplitOptions.RemoveEmptyEntries);
            }

            // Clear the checklist of all items
            chklistKeywords.Items.Clear();

            // Create the checkbox map - populate keyword checklist with all possibilities
            foreach (string keywordValue in keywordsAll)
            {
                if (keywordValue != null)
                {
                    // Items carry a two-space prefix. Stored checked names keep it, so FindByText
                    // matches later. GetKeyWordClause trims it off before building LIKE terms.
                    chklistKeywords.Items.Add("  " + keywordValue);
                }
            }

            // See if new item is being set this round
            if (onNewTopic)
            {
                // Clear all checked items from stream - all in this case
                keywordsChecked = keyWordString.Split(new string[] { "|" }, maxKeywordCount, StringSplitOptions.RemoveEmptyEntries);

                // Make all checkboxes unchecked in case values where set in previous round - they are not valid for new round
                for (Int32 j = 0; j < chklistKeywords.Items.Count; ++j)
                {
                    System.Web.UI.WebControls.ListItem item = chklistKeywords.Items[j];
                    item.Selected = false;

                    checkKeyWordString += item.Text + "|";
                }

                SetAndPersist("KeyWordsChecked", "");

            }
            else
            {
                // Set the previously checked into the array
                checkKeyWordString = GetPersisted("KeyWordsChecked");

                // Create the checkedList
                keywordsChecked = checkKeyWordString.Split(new string[] { "|" }, maxKeywordCount, StringSplitOptions.RemoveEmptyEntries);

                // Check the ones that are checked
                foreach (string valueChecked in keywordsChecked)
                {
                    System.Web.UI.WebControls.ListItem item = chklistKeywords.Items.FindByText(valueChecked);

                    if (item != null)
                    {
                        item.Selected = true;
                    }
                }
              
            }

            // With show-all set, the keyword list is grayed and disabled because the keyword
            // filter is skipped.
            if (chkShowAllTopics.Checked)
            {
                chklistKeywords.Enabled = false;
                chklistKeywords.ForeColor = Color.Gray;

            }
            else
            {
                chklistKeywords.Enabled = true;
                chklistKeywords.ForeColor = Color.Black;

            }

            // Save the new keywords and showAll
            SetAndPersist("KeyWordsLast", keyWordString);
            Session["keywordShowAll"] = blankFind;

        }

        /// <summary>
        /// On postback the checked and full keyword lists are rebuilt from the checkbox items. With
        /// show-all, both arrays keep their prior contents and the stored "KeyWordsChecked" is left
        /// unchanged.
        /// </summary>
        private void ProcessCheckListState()
        {
            // Save the new KeyWordsChecked List

            // Capture the ones to restore on next postback
            string checkKeyWordString = "";
            string oldKeywordString = "";
            bool blankFind = false;

            if (chkShowAllTopics.Checked)
            {
                chklistKeywords.Enabled = false;
                checkKeyWordString = "";
                oldKeywordString = ""; // Not user-generated string

                blankFind = true;
                chklistKeywords.ForeColor = Color.Gray;
            }
            else
            {
                chklistKeywords.Enabled = true;
                chklistKeywords.ForeColor = Color.Black;


                // Persist KeyWordChecked
                // Create concatenated string by iterating through array
                foreach (System.Web.UI.WebControls.ListItem item in chklistKeywords.Items)
                {
                    if (item.Selected == true)
                    {
                        checkKeyWordString += item.Text + "|";
                    }

                    oldKeywordString += item.Text + "|";
                }


                // The strings end with '|', which RemoveEmptyEntries drops on splitting back.
                keywordsChecked = checkKeyWordString.Split(new string[] { "|" }, maxKeywordCount, StringSplitOptions.RemoveEmptyEntries);
                keywordsAll = oldKeywordString.Split(new string[] { "|" }, maxKeywordCount, StringSplitOptions.RemoveEmptyEntries);

                SetAndPersist("KeyWordsChecked", checkKeyWordString);
            }

            Session["keywordShowAll"] = blankFind;

        }

        private void PopulateTopicList()
        {
            try
            {
                // Create sql string and databind
                string SqlString = GetSqlString(machineType, keywordsChecked, keywordsAll, searchWord);
                SqlDataSource1.SelectCommand = SqlString;

                // Databind both controls
                SqlDataSource1.DataBind();
                GridView1.DataBind();
            }
            catch (Exception)
            {
                throw;
            }
        }
        protected string GetSqlString(string machineType,string[] keywordsChecked,string[] keywordsAll, string searchWord)
        {
            string sqlString = "";
            // DISTINCT is needed because the joins yield one row per topic, keyword and step
            // combination.
            string sqlCommon = "SELECT DISTINCT Topic.MachineType, Topic.ID AS ID, Topic.MajorGroup, Topic.GroupSeqNumber, Topic.ContentFolder ";
            string sqlTableName = "FROM Steps INNER JOIN ((KeyWords INNER JOIN Topic_Keyword ON KeyWords.ID = Topic_Keyword.KeyWordID) INNER JOIN Topic ON Topic_Keyword.TopicID = Topic.ID) ON Steps.TopicID = Topic.ID ";
            string sqlWhere = GetWhereClause(machineType, keywordsChecked, keywordsAll, searchWord);
            // This order keeps each MajorGroup's rows contiguous, which GridView1_RowCreated
            // relies on to insert one header per group.
            string sqlOrderBy = "ORDER BY Topic.MachineType, Topic.MajorGroup, Topic.GroupSeqNumber";
            sqlString = sqlCommon + sqlTableName + sqlWhere + sqlOrderBy;

            return sqlString;
        }

        /// <summary>
        /// The machine filter always applies. The keyword and search parts are each an OR list,
        /// ANDed with it. Example for Mill with keywords a and b: " WHERE (Topic.MachineType)=
        /// 'Mill' AND ((KeyWords.KeyWord Like '%a%') OR (KeyWords.KeyWord Like '%b%'))".
        /// </summary>
        private string GetWhereClause(string machineType,string[] keywordsChecked, string[] keywordsAll, string searchWord)
        {
            string results = "";

            // Get the machineType
            string machineString = "(Topic.MachineType)= '" + machineType.Replace("'", "''") + "'";

            // Build the where clause
            string keyWordClause = string.Empty;
            keyWordClause = GetKeyWordClause(keywordsChecked, keywordsAll);

            string searchWordClause = string.Empty;
            if (searchWord.Length > 0)
            {
                searchWordClause += GetSearchWordClause(searchWord);
            }

            // Apply the search logic
            if ((keyWordClause.Length > 0) && (searchWordClause.Length > 0))
            {
                results = " WHERE ("+ machineString + " AND ((" + keyWordClause + ") AND (" + searchWordClause + ")))";
            }
            else if (keyWordClause.Length > 0)
            {
                // Just keywords
                results = " WHERE " + machineString + " AND (" + keyWordClause + ")";
            }
            else if (searchWordClause.Length > 0)
            {
                results = " WHERE " + machineString + " AND (" + searchWordClause + ")";
            }
            else
            {
                results = " WHERE " + machineString;
            }

            return results;
        }

        private string GetKeyWordClause(string[] keywordsChecked, string[] keywordsAll)
        {
            string results = "";

            // Show-all yields "", so no keyword filter is applied. With nothing checked, all
            // keywords are used instead.
            if (chkShowAllTopics.Checked == false)
            {
                string[] keywordsToUse;

                // Determine which keywords to use
                if (keywordsChecked.Count() > 0)
                {
                    keywordsToUse = keywordsChecked;
                }
                else
                {
                    keywordsToUse = keywordsAll;
                }

                for (Int32 i = 0; i < keywordsToUse.Count(); ++i)
                {
                    String keyword = keywordsToUse[i];

                    if (keyword != null)
                    {
                        string trimmedKeyword = keyword.Trim();

                        if (trimmedKeyword.Length > 0)
                        {
                            results += "(KeyWords.KeyWord Like '%" + trimmedKeyword.Replace("'", "''") + "%')";

                            // If not the last keyword in list, add the OR
                            if (i < (keywordsToUse.Count() - 1))
                            {
                                results += " OR ";
                            }
                        }
                    }
                }

            }
            return results;
        }

        /// <summary>
        /// A topic matches if the text occurs in its title, a step title, a keyword or step
        /// bullets.
        /// </summary>
        private string GetSearchWordClause(string searchWord)
        {
            string escapedWord = searchWord.Replace("'", "''");
            string results = "(Topic.Title Like '%" + escapedWord + "%')";
            results += " OR (Steps.Title Like '%" + escapedWord + "%')" ;
            results += " OR (KeyWords.KeyWord Like '%" + escapedWord + "%')";
            results += " OR (Steps.Bullets Like '%" + escapedWord + "%')";

            return results;
        }

        protected void GridView1_RowCreated(object sender, GridViewRowEventArgs e)
        {
            string snewMajorGroup = "";

            // The title reflects the show-all state from the session. The search text is
            // HTML-encoded because cell Text is rendered as markup.
            if (e.Row.RowType == DataControlRowType.Header)
            {
                // Assume no blank searches
                bool blankFind = false;

                // Retreive the show all checkbox state from the Session Cache
                object keywordShowAll = Session["keywordShowAll"];
                if (keywordShowAll != null)
                {
                    blankFind = (bool)keywordShowAll;
                }

                string titleName;

                if (blankFind)
                {
                    titleName = "IXDEZO Index (All Topics";
                }
                else
                {
                    titleName = "IXDEZO Index (Featured Topics";
                }

                if(searchWord.Length > 0)
                {
                    titleName = titleName + " that contain \"" + HttpUtility.HtmlEncode(searchWord) + "\")";
                }
                else
                {
                    titleName += ")";
                }

                e.Row.Cells[0].Text = titleName; 
            }

            // Look for changes in the MajorGroup
            if (DataBinder.Eval(e.Row.DataItem, "MajorGroup") != null)
            {
                snewMajorGroup = DataBinder.Eval(e.Row.DataItem, "MajorGroup").ToString();
            }

            // sPreviousRowGroup starts empty on every request, so the first group always gets a
            // header. Rows without MajorGroup get none.
            if (snewMajorGroup != sPreviousRowGroup && snewMajorGroup != String.Empty)
            {

                this.sPreviousRowGroup = snewMajorGroup;
                GridView grid = (GridView)sender;

                // creating a customized GridViewRow
                GridViewRow tRow = new GridViewRow(0, 0, DataControlRowType.DataRow, DataControlRowState.Insert);

                // using TableCell instead of DataControlFieldCell as its no longer bound to any Data/FieldType 
                TableCell headerCell = new TableCell();
                string MajorGroupLongName = "";

                // Letters outside A to J give just "Group X" with no suffix.
                switch (snewMajorGroup)
                {
                    case "A":
                        MajorGroupLongName = " - General";
                        break;
                    case "B":
                        MajorGroupLongName = " - Information Functions";
                        break;
                    case "C":
                        MajorGroupLongName = " - DRO";
                        break;
                    case "D":
                        MajorGroupLongName = " - Program Events";
                        break;
                    case "E":
                        MajorGroupLongName = " - Other Program Features";
                        break;
                    case "F":
                        MajorGroupLongName = " - Edit";
                        break;
                    case "G":
                        MajorGroupLongName = " - Setup";
                        break;
                    case "H":
                        MajorGroupLongName = " - Run";
                        break;
                    case "I":
                        MajorGroupLongName = " - Program I/O";
                        break;
                    case "J":
                        MajorGroupLongName = " - Other";
                        break;
                }

                headerCell.Text = "Group " + snewMajorGroup + MajorGroupLongName;

                // adding a css class for the GroupHeaderRow
                headerCell.CssClass = "GroupHeaderStyle";

                // adding the Cell to the Row
                tRow.Cells.Add(headerCell);

                // adding the Row to the Table control at position <Rows.Count - 1>
                // we are reducing 1 as Header and Footer are also rows
                grid.Controls[0].Controls.AddAt(e.Row.RowIndex + iGroupHeaderIndex, tRow);

                // increment for even rows
                ++iGroupHeaderIndex;
            }
        }

        private void SetAndPersist(string RequstQueryField, string Value)
        {
            Session[RequstQueryField] = Value;
        }

        private string GetPersisted(string RequstQueryField)
        {
            object PersistedObject = Session[RequstQueryField];
            if (PersistedObject != null)
            {
                return PersistedObject.ToString();
            }
            return "";
        }

        /// <summary>
        /// The query string wins, then the session, then DefaultValue. The result is always stored
        /// back in the session.
        /// </summary>
        private void GetAndPersist(string RequstQueryField, out string PersistedString, string DefaultValue)
        {
            PersistedString = this.Context.Request.QueryString[RequstQueryField];

            if (PersistedString == null)
            {
                // That is, only the QueryString was not there
                PersistedString = (string)Session[RequstQueryField];
                if (PersistedString == null)
                {
                    PersistedString = DefaultValue;
                }
            }

            Session[RequstQueryField] = PersistedString;
        }
        /// <summary>
        /// Returns the posted control name only on postback, and "" otherwise. Auto-postback
        /// controls post it in the postEventSourceID field. If that is empty, the value posted in
        /// hidSourceID is used.
        /// </summary>
        private string GetPostBackControlName()
        {
            string autoPostBackControlName = string.Empty;

            if (IsPostBack)
            {
                if ((Request.Form[postEventSourceID] != null) && (Request.Form[postEventSourceID] != string.Empty))
                {
                    //use this for EventControl.AutoPostBack=true
                    autoPostBackControlName = Request.Form[postEventSourceID];
                }
                else // if Web control that caused the post back is a button (IQueryString() does not work in this situation)
                {
                    if ((Request.Form[hidSourceID.UniqueID] != null) && (Request.Form[hidSourceID.UniqueID] != string.Empty))
                    {
                        autoPostBackControlName = Request.Form[hidSourceID.UniqueID];
                    }
                }
            }
            // Cleared on every request so a stale name cannot trigger a clear on the next
            // postback.
            hidSourceID.Value = ""; // Reset hidden value for next interation
            return autoPostBackControlName;
        }
        private Boolean IsAnMovieFile(object data)
        {
            if (data is DBNull)
            {
                return false;
            }
            else
            {
                string filePath = (String)data;
                string extension = Path.GetExtension(filePath).ToLower();

                if ((extension == ".mp4") || (extension == ".mov"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


    }
}
