/*
 * Builds and runs the grid that pairs each selected source PST/OST file with a target: an Exchange
 * mailbox, a Microsoft 365 mailbox or an output PST path. It then turns the wizard's choices into
 * the current job record and stores it. InitializeOutputPSTGrid lays out the columns for the
 * chosen target. LoadMappingsToGrid then fills mappingList, inserts a Priority column at index 0
 * and binds the grid to mappingList through a BindingSource. The click, value-changed and menu
 * handlers edit mappingList rows through that binding or through fixed cell indexes that count the
 * Priority column, so they expect that order of calls. FinishButtonJobForm_Click copies the
 * settings into GlobalApp.mCurrentJob and saves them through databaseClass.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Azure.Identity;
using Microsoft.Graph;
using System.IO;
using System.Web.UI.WebControls;
using System.Management;
using System.Web;
using System.Diagnostics.Eventing.Reader;
using Microsoft.Exchange.WebServices.Data;
using System.Drawing;
using QuavaVex.Properties;


namespace QuavaVex
{
    public partial class JobForm : Form
    {
        // Set once InitializeOutputPSTGrid has attached its grid handlers.
        private bool outputPSTGridHandlersAdded;

        /// <summary>
        /// This rebuilds the grid's columns to fit the chosen target. Exchange and M365 show
        /// mailbox, edit, type and move-to-folder columns, while PST shows destination, browse,
        /// name and remove. The Priority column is added later by LoadMappingsToGrid at index 0, which
        /// moves every column here one place to the right.
        /// </summary>
        private void InitializeOutputPSTGrid()
        {
            // Columns are declared by hand below and rows come only from mappingList, so the user
            // cannot add or delete grid rows directly; removal goes through the Remove column in
            // CellClick.
            OutputPSTGrid.AutoGenerateColumns = false;
            OutputPSTGrid.AllowUserToAddRows = false;
            OutputPSTGrid.AllowUserToDeleteRows = false;
            OutputPSTGrid.AllowUserToResizeRows = false;
            OutputPSTGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            OutputPSTGrid.RowHeadersVisible = false;



            // The binding is dropped first because a DataGridView that is bound to a data source
            // does not allow its rows to be cleared directly.
            OutputPSTGrid.DataSource = null;

            OutputPSTGrid.Rows.Clear();
            // Every call starts from an empty column set, so switching the target type never
            // leaves columns of the other layout behind.
            OutputPSTGrid.Columns.Clear();



            OutputPSTGrid.RowsDefaultCellStyle.BackColor = Color.White;
            // The header colors set below take effect only while visual styles are turned off for
            // the headers.
            OutputPSTGrid.EnableHeadersVisualStyles = false;

            OutputPSTGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(240, 240, 240);
            OutputPSTGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(70, 70, 70);
            OutputPSTGrid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 8.5f);
            OutputPSTGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            OutputPSTGrid.ColumnHeadersHeight = 32;


            OutputPSTGrid.DefaultCellStyle.SelectionForeColor = Color.FromArgb(70, 70, 70); // Dark gray text color

            if (OutputPSTGrid.Columns.Contains("OutputPSTName"))
            {
                OutputPSTGrid.Columns["OutputPSTName"].ReadOnly = false;
            }

            OutputPSTGrid.DefaultCellStyle.SelectionBackColor = Color.LightGray;

            // The header selection colors match the normal header colors, so a selected header
            // looks the same as an unselected one.
            OutputPSTGrid.ColumnHeadersDefaultCellStyle.SelectionBackColor = OutputPSTGrid.ColumnHeadersDefaultCellStyle.BackColor;
            OutputPSTGrid.ColumnHeadersDefaultCellStyle.SelectionForeColor = OutputPSTGrid.ColumnHeadersDefaultCellStyle.ForeColor;

            // Common styles
            OutputPSTGrid.RowsDefaultCellStyle.BackColor = Color.White;
            OutputPSTGrid.RowsDefaultCellStyle.Font = new Font("Segoe UI", 8.5f);
            OutputPSTGrid.RowsDefaultCellStyle.ForeColor = Color.FromArgb(70, 70, 70);

            // The source column comes first in every layout, so after the Priority insert it sits
            // at index 1, which the handlers read as Cells[1].
            OutputPSTGrid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = "Source PST/OST",
                DataPropertyName = "SourceFilePath",
                Name = "SourceFilePath",
                ReadOnly = true,
                MinimumWidth = 80,
                Width = 140
            });


            if (ExchangeTargetRadio.Checked || M365TargetRadio.Checked)
            {
                // Only the first row is checked. A list built for PST output is dropped so that
                // LoadMappingsToGrid, which fills rows only when the list is empty, rebuilds it
                // for mailboxes.
                if (mappingList.Count > 0)
                {
                    var first = mappingList[0];
                    if (first.MailboxType == "PST")
                    {
                        mappingList.Clear();
                    }
                }
                // After the Priority insert, this layout reads: 0 Priority, 1 source, 2
                // TargetMailbox, 3 Edit, 4 MailboxType, 5 MoveTo. OnMenuItemClicked writes to
                // Cells[5] on that basis.
                OutputPSTGrid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    HeaderText = "Target Mailbox",
                    DataPropertyName = "TargetMailbox",
                    Name = "TargetMailbox",
                    MinimumWidth = 80,
                    ReadOnly = true,
                    Width = 140
                });

                // Add edit icon column
                var editColumn = new DataGridViewImageColumn
                {
                    HeaderText = "Edit",
                    Name = "Edit",
                    ReadOnly = true,
                    MinimumWidth = 54,
                    Width = 95

                };
                // Edit cells have no bound value, so NullValue makes every row show the pencil
                // image. CellClick reacts to the column name "Edit", not to the image.
                editColumn.DefaultCellStyle.NullValue = QuavaVex.Properties.Resources.Pencil_img_2; // Pencil icon
                OutputPSTGrid.Columns.Add(editColumn);

                OutputPSTGrid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    HeaderText = "Type",
                    DataPropertyName = "MailboxType",
                    Name = "MailboxType",
                    MinimumWidth = 60,
                    ReadOnly = true,
                    Width = 100
                });

                OutputPSTGrid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    HeaderText = "Move To Folder",
                    Name = "MoveTo",
                    DataPropertyName = "MoveToFolder",
                    MinimumWidth = 70,
                    ReadOnly = true,
                    Width = 120

                });
                // The items are cleared first because this method runs again on each target
                // change. Both entries call OnMenuItemClicked, which chooses its action by their
                // text.
                editMenu.Items.Clear();
                editMenu.Items.Add("Click to specify", null, OnMenuItemClicked);
                editMenu.Items.Add("Custom Folder Name", null, OnMenuItemClicked);
            }

            else if (PSTTargetRadio.Checked)
            {
                if (mappingList.Count > 0)
                {
                    var first = mappingList[0];
                    // This mirrors the mailbox branch: a list built for Exchange or M365 is
                    // dropped so that LoadMappingsToGrid rebuilds it with PST destinations.
                    if (first.ExportingTo == "Exchange" || first.ExportingTo == "M365")
                    {
                        mappingList.Clear();

                    }
                }
                // After the Priority insert, this layout reads: 0 Priority, 1 source, 2
                // DestinationPath, 3 Action, 4 OutputPSTName, 5 Remove. The rename and remove code
                // read Cells[2] on that basis.
                OutputPSTGrid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    HeaderText = "Destination File Path",
                    DataPropertyName = "DestinationPath",
                    Name = "DestinationPath",
                    MinimumWidth = 80,
                    ReadOnly = true,
                    Width = 140
                });
                // The CellPainting handler below draws these buttons, and clicks on them go to the
                // "Action" branch of CellClick.
                var buttonColumn = new DataGridViewButtonColumn
                {
                    HeaderText = "Action",
                    Text = "Browse",
                    MinimumWidth = 60,
                    ReadOnly = true,

                    UseColumnTextForButtonValue = true,
                    Name = "Action",
                    Width = 100

                };
                buttonColumn.DefaultCellStyle.ForeColor = Color.White;
                buttonColumn.DefaultCellStyle.BackColor = Color.FromArgb(37, 78, 151);
                OutputPSTGrid.Columns.Add(buttonColumn);

                OutputPSTGrid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    HeaderText = "Name",
                    DataPropertyName = "OutputPSTName",
                    Name = "OutputPSTName",
                    MinimumWidth = 60,
                    Width = 100
                });


                // Add trash column
                var removeColumn = new DataGridViewImageColumn
                {
                    HeaderText = "Remove",
                    Name = "Remove",
                    ReadOnly = true,
                    MinimumWidth = 54,
                    Width =95

                };
                // Like the Edit column, every row shows the image through NullValue, and CellClick
                // acts on the column name "Remove".
                removeColumn.DefaultCellStyle.NullValue = QuavaVex.Properties.Resources.Delete_125;

           
                OutputPSTGrid.Columns.Add(removeColumn);
                
                // In this layout, Name is the only text column the user can type into. Its edits
                // reach OutputPSTGrid_CellValueChanged, which rebuilds the destination path.
                OutputPSTGrid.Columns["OutputPSTName"].ReadOnly = false;
            }

            // Typing or F2 starts an edit. CellClick also calls BeginEdit on the Name column, so a
            // single click is enough there.
            OutputPSTGrid.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;

            // The grid keeps the handlers below across calls, so they are attached only once.
            if (outputPSTGridHandlersAdded)
            {
                return;
            }
            outputPSTGridHandlersAdded = true;

            OutputPSTGrid.CurrentCellDirtyStateChanged += (s, e) =>
            {
                // Combo box and check box cells otherwise keep a new value uncommitted until the
                // cell loses focus. Committing on the dirty-state change raises CellValueChanged
                // at once, so a Priority choice reorders the rows immediately.
                if (OutputPSTGrid.CurrentCell?.OwningColumn is DataGridViewComboBoxColumn ||
                    OutputPSTGrid.CurrentCell?.OwningColumn is DataGridViewCheckBoxColumn)
                {
                    if (OutputPSTGrid.IsCurrentCellDirty)
                    {
                        OutputPSTGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                    }
                }
            };

            OutputPSTGrid.CellPainting += (s, e) =>
            {
                // Only data rows of the Action column are drawn here. The header row has index -1
                // and keeps the default painting.
                if (e.RowIndex >= 0 && (OutputPSTGrid.Columns[e.ColumnIndex].Name == "Action"))
                {
                    // Paint background without text
                    e.PaintBackground(e.ClipBounds, true);

                    // The fill covers the whole cell and replaces the standard button look with a
                    // solid block.
                    using (var fillBrush = new SolidBrush(Color.FromArgb(37, 78, 151)))
                    {
                        e.Graphics.FillRectangle(fillBrush, e.CellBounds);
                    }


                    using (var borderPen = new Pen(Color.White))
                    {
                        // Width and height are reduced by one so that the right and bottom edges
                        // of the outline fall inside the cell instead of on its neighbour's first
                        // pixel.
                        var borderRect = new Rectangle(e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Width - 1, e.CellBounds.Height - 1);
                        e.Graphics.DrawRectangle(borderPen, borderRect);
                    }

                    // Draw centered "Browse" text
                    TextRenderer.DrawText(
                        e.Graphics,
                        "Browse",
                        OutputPSTGrid.Font,
                        e.CellBounds,
                        Color.White,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                    );
                    // Setting Handled stops the grid from drawing its own button and text over
                    // this painting.
                    e.Handled = true;
                }
            };


            

        }

        /// <summary>
        /// Only shows a message box and touches no mapping data.
        /// </summary>
        private void NotApplicablieClicked(object sender, EventArgs e)
        {
            MessageBox.Show("Change Mapping clicked");
        }

        private void CustomFolderNameClicked(object sender, EventArgs e)
        {
            MessageBox.Show("Remove Mapping clicked");
        }
        /// <summary>
        /// Handles two columns: a Priority change moves the row to its new position, and an
        /// OutputPSTName change rebuilds the PST destination path of the matching mapping.
        /// </summary>
        private void OutputPSTGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Columns["Priority"] exists only after LoadMappingsToGrid has inserted it; before that,
            // the indexer returns null and .Index throws.
            if (e.ColumnIndex == OutputPSTGrid.Columns["Priority"].Index && e.RowIndex >= 0)
            {
                if (e.RowIndex >= 0)
                {
                    // This assumes the grid is bound through a BindingSource over a BindingList;
                    // if LoadMappingsToGrid has not run yet, these casts give null and the next line
                    // throws.
                    var bindingSource = OutputPSTGrid.DataSource as BindingSource;
                    var list = bindingSource.DataSource as BindingList<MailboxMappingRow>;
                    // The item is kept before it is removed so that it can be inserted again at
                    // its new position.
                    var item = list[e.RowIndex];

                    // Get new priority from combo box
                    int newPriority = Convert.ToInt32(OutputPSTGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);

                    // Example: with rows A, B, C, D, setting D (index 3) to priority 1 gives A, B,
                    // C after RemoveAt(3), D, A, B, C after Insert(0), and priorities 1 to 4 after
                    // the loop. Because the combo offers only 1..Count, the insert index stays in
                    // range.
                    list.RemoveAt(e.RowIndex);

                    list.Insert(newPriority - 1, item);

                    // Renumbering keeps the priorities a gapless 1..n that matches the list order,
                    // so every value still has a matching combo item.
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].Priority = i + 1;
                    }

                    // ResetBindings(false) redraws all rows from the list because several
                    // priorities changed. The false argument tells the grid that the columns stay
                    // the same.
                    bindingSource.ResetBindings(false);
                }
            }

            if (OutputPSTGrid.Columns[e.ColumnIndex].Name == "OutputPSTName" )
            {

                try
                {
                    string newFileName = "";
                    var sourceFilePath = "";
                    string destinationPath = "";
                    
                        // The cell indexes count the Priority column: in the PST layout, index 1
                        // is SourceFilePath and index 2 is DestinationPath.
                        newFileName = $"{OutputPSTGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString()}";

                        // Extract directory of current path
                        destinationPath = OutputPSTGrid.Rows[e.RowIndex].Cells[2].Value?.ToString();
                        sourceFilePath = OutputPSTGrid.Rows[e.RowIndex].Cells[1].Value?.ToString();
                        // An empty name leaves both the path and the mapping untouched.
                        if (!string.IsNullOrEmpty(newFileName))
                        {
                            if (e.RowIndex >= 0 && !string.IsNullOrEmpty(newFileName))
                            {

                                // The new name keeps the folder of the current path and gets
                                // ".pst" added unless it ends with it. Example: "C:\Out\a.pst"
                                // renamed to "b" or "b.pst" becomes "C:\Out\b.pst".
                                string dir = Path.GetDirectoryName(destinationPath);
                                destinationPath = dir + @"\" + newFileName + (newFileName.EndsWith(".pst", StringComparison.OrdinalIgnoreCase) ? "" : ".pst");

                            }

                            // The mapping is found by source path rather than by row index, and
                            // only the first match is updated.
                            foreach (var row in mappingList)
                            {
                                if (row.SourceFilePath == sourceFilePath)
                                {
                                    row.DestinationPath = destinationPath;
                                    break;
                                }
                            }
                            // Only the destination cell, column 2 in the PST layout, is repainted
                            // to show the new path.
                            OutputPSTGrid.InvalidateCell(2, e.RowIndex);

                        }
                    
                }
                catch (Exception ex)
                {
                    // Any exception here is only logged; nothing is shown to the user.
                    LogManager.Logs(ex.Message);
                }
            }
        }

        

        /// <summary>
        /// Fills mappingList from the two lists only when it is empty, so a list that already
        /// exists, including one with user edits, is kept. Then it adds the Priority column and
        /// binds the grid.
        /// </summary>
        private void LoadMappingsToGrid(List<string> selectedFiles, List<EmailAddress> allUsers)
        {
            try
            {
                if(selectedFiles.Count > 0 || allUsers.Count > 0)
                {
                    if (mappingList.Count == 0)
                    {
                        // Files and users are paired by position. With 3 files and 5 users,
                        // rowCount is 3, so files 1 to 3 get users 1 to 3 and the last two users
                        // go unused. If either list is empty, no rows are added, but the column
                        // and binding are still set up.
                        int rowCount = Math.Min(selectedFiles.Count, allUsers.Count);

                        if (ExchangeTargetRadio.Checked)
                        {
                            for (int i = 0; i < rowCount; i++)
                            {
                                string source = selectedFiles[i];
                                string targetMailbox = allUsers[i].Address;

                                // Each row starts with migration counters of "0", a process value
                                // of "-1", no dates, a fresh GUID and the current job's name.
                                // Exchange rows and M365 rows differ only in ExportingTo.
                                mappingList.Add(new MailboxMappingRow
                                {
                                    Priority = i + 1,
                                    SourceFilePath = source,
                                    TargetMailbox = targetMailbox,
                                    MailboxType = "Primary mailbox",
                                    Editcolumn = "...",
                                    ExportingTo = "Exchange",
                                    MoveToFolder = "Click to specify",
                                    btotalItems = "0",
                                    balreadyMigrated = "0",
                                    bfilteredItems = "0",
                                    bfailedItems = "0",
                                    bMigrationProcess = "-1",
                                    bmigratedItems = "0",
                                    bEndDate = null,
                                    bStartDate = null,
                                    bMigrationState = "0",
                                    mailboxGuid = Guid.NewGuid().ToString(),
                                    mJob_Name = GlobalApp.mCurrentJob.job_name,
                                });
                            }
                        }

                        else if (M365TargetRadio.Checked)
                        {
                            // Identical to the Exchange loop except that ExportingTo is "M365", a
                            // value InitializeOutputPSTGrid checks when the target switches to
                            // PST.
                            for (int i = 0; i < rowCount; i++)
                            {
                                string source = selectedFiles[i];
                                string targetMailbox = allUsers[i].Address;

                                mappingList.Add(new MailboxMappingRow
                                {
                                    Priority = i + 1,
                                    SourceFilePath = source,
                                    TargetMailbox = targetMailbox,
                                    MailboxType = "Primary mailbox",
                                    Editcolumn = "...",
                                    ExportingTo = "M365",
                                    MoveToFolder = "Click to specify",
                                    btotalItems = "0",
                                    balreadyMigrated = "0",
                                    bfilteredItems = "0",
                                    bfailedItems = "0",
                                    bMigrationProcess = "-1",
                                    bmigratedItems = "0",
                                    bEndDate = null,
                                    bStartDate = null,
                                    bMigrationState = "0",
                                    mailboxGuid = Guid.NewGuid().ToString(),
                                    mJob_Name = GlobalApp.mCurrentJob.job_name
                                });
                            }
                        }

                        else if (PSTTargetRadio.Checked)
                        {
                            for (int i = 0; i < rowCount; i++)
                            {
                                string source = selectedFiles[i];

                                string destPST = "";
                                // In PST mode, the allUsers entry at the same position supplies
                                // the destination, with its extension changed to .pst.
                                destPST = Path.ChangeExtension(allUsers[i].ToString(), ".pst");

                                // PST rows get MailboxType "PST", the value
                                // InitializeOutputPSTGrid checks to discard this list when the
                                // target switches to a mailbox. OutputPSTName starts empty.
                                mappingList.Add(new MailboxMappingRow
                                {
                                    Priority = i + 1,
                                    SourceFilePath = source,
                                    DestinationPath = destPST,
                                    OutputPSTName = "",
                                    MailboxType = "PST",
                                    btotalItems = "0",
                                    balreadyMigrated = "0",
                                    bfilteredItems = "0",
                                    bfailedItems = "0",
                                    bMigrationProcess = "-1",
                                    bmigratedItems = "0",
                                    bEndDate = null,
                                    bStartDate = null,
                                    bMigrationState = "0",
                                    mailboxGuid = Guid.NewGuid().ToString(),
                                    mJob_Name = GlobalApp.mCurrentJob.job_name
                                });
                            }
                        }

                    }
                    // The combo writes to the bound Priority property. A cell value missing from
                    // Items raises the grid's DataError, so the items must cover every priority
                    // from 1 to Count.
                    var priorityColumn = new DataGridViewComboBoxColumn
                    {
                        HeaderText = "Priority",
                        DataPropertyName = "Priority",
                        Name = "Priority",
                        ReadOnly = false,
                        DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton,
                        FlatStyle =  FlatStyle.Flat,
                        Width = 60
                    };
                    priorityColumn.Items.AddRange(Enumerable.Range(1, mappingList.Count).Cast<object>().ToArray());

                    // Inserting at index 0 moves every column added by InitializeOutputPSTGrid one
                    // place to the right. The numeric cell indexes in the handlers assume this
                    // shift.
                    OutputPSTGrid.Columns.Insert(0, priorityColumn);

                    // The BindingSource wraps mappingList itself. Handlers that change rows
                    // therefore call ResetBindings or Refresh to make the grid show the changes.
                    OutputPSTGrid.DataSource = new BindingSource(mappingList, null);

                    OutputPSTGrid.ClearSelection();
                    OutputPSTGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                    OutputPSTGrid.MultiSelect = false;
                }
                
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the grid keeps whatever state it had reached.
                LogManager.Logs(ex.Message);
            }
        }

        /// <summary>
        /// Each branch checks the name of the clicked column. Edit and Action work on the bound row
        /// object, while Remove and MoveTo work through row indexes.
        /// </summary>
        private void OutputPSTGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (e.RowIndex >= 0 && OutputPSTGrid.Columns[e.ColumnIndex].Name == "Edit")
                {
                    var bindingSource = OutputPSTGrid.DataSource as BindingSource;
                    BindingList<MailboxMappingRow> bindingList = bindingSource.DataSource as BindingList<MailboxMappingRow>;
                    // The grid row index is used directly as the list index, which relies on the
                    // rows appearing in list order.
                    var currentRow = bindingList[e.RowIndex];
                    // The dialog offers every loaded address and preselects the current one. Only
                    // OK writes the chosen mailbox and mailbox type back into the bound row.
                    var mailboxAddresses = allUsers.Select(u => u.Address).ToList();
                    using (var selectForm = new SelectMailboxDialog(mailboxAddresses, currentRow.TargetMailbox))
                    {
                        if (selectForm.ShowDialog() == DialogResult.OK)
                        {
                            currentRow.TargetMailbox = selectForm.SelectedMailbox;
                            currentRow.MailboxType = selectForm.SelectedMailboxType;
                            bindingSource.ResetBindings(false);
                        }
                    }
                }
                // BeginEdit(true) selects the existing text, so typing replaces it.
                if (OutputPSTGrid.Columns[e.ColumnIndex].Name == "OutputPSTName")
                {
                    // Immediately start editing — no need for second click
                    OutputPSTGrid.BeginEdit(true);
                }
                if (e.RowIndex >= 0 && OutputPSTGrid.Columns[e.ColumnIndex].Name == "Remove")
                {
                    // Confirm deletion
                    if (MessageBox.Show("Are you sure you want to delete this row?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // Capture source file and email from the row before removing
                        var source = OutputPSTGrid.Rows[e.RowIndex].Cells[1].Value;
                        // In the PST layout, Cells[1] holds the source path and Cells[2] the
                        // destination path.
                        var email = OutputPSTGrid.Rows[e.RowIndex].Cells[2].Value;

                        // Remove from your mapping list
                        mappingList.RemoveAt(e.RowIndex);

                        // Remove from backing collections
                        if (((IEnumerable<object>)selectedFiles).Contains(source))
                            selectedFiles.Remove(source.ToString());

                        // The cell value is looked up as an object, and Remove gets its text
                        // converted to an EmailAddress.
                        if (((IEnumerable<object>)allUsers).Contains(email))
                            allUsers.Remove(email.ToString());

                        // Renumbering closes the gap: removing the second of four rows turns
                        // priorities 1, 3, 4 into 1, 2, 3.
                        for (int i = 0; i < mappingList.Count; i++)
                        {
                            mappingList[i].Priority = i + 1;
                        }

                        // The items shrink to 1..Count, so every remaining priority still has a
                        // matching item and no out-of-range choice is offered.
                        var priorityColumn = OutputPSTGrid.Columns["Priority"] as DataGridViewComboBoxColumn;
                        if (priorityColumn != null)
                        {
                            priorityColumn.Items.Clear();
                            priorityColumn.Items.AddRange(Enumerable.Range(1, mappingList.Count).Cast<object>().ToArray());
                        }

                        // Refresh grid
                        OutputPSTGrid.Refresh();



                    }
                    else
                    {
                        // On No, clearing the current cell and cancelling leave no cell selected
                        // or in edit mode.
                        OutputPSTGrid.CurrentCell = null;
                        OutputPSTGrid.EndEdit();
                        OutputPSTGrid.CancelEdit();
                    }

                }
                // Browse sets the destination to the chosen folder plus the source file's name
                // with a .pst extension.
                if (e.RowIndex >= 0 && OutputPSTGrid.Columns[e.ColumnIndex].Name == "Action")
                {
                    var bindingSource = OutputPSTGrid.DataSource as BindingSource;
                    BindingList<MailboxMappingRow> bindingList = bindingSource.DataSource as BindingList<MailboxMappingRow>;
                    var currentRow = bindingList[e.RowIndex];
                    using (var folderDialog = new FolderBrowserDialog())
                    {
                        folderDialog.Description = "Select a folder:";
                        folderDialog.ShowNewFolderButton = true;
                        if (folderDialog.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(folderDialog.SelectedPath))
                        {
                            string selectedFolder = folderDialog.SelectedPath;
                            currentRow.DestinationPath = selectedFolder;

                            // Example: folder D:\Out with source C:\Mail\box.ost gives
                            // D:\Out\box.pst. With no source file name, the folder path itself
                            // gets the extension, giving D:\Out.pst.
                            string fileName = Path.GetFileName(OutputPSTGrid.Rows[e.RowIndex].Cells["SourceFilePath"].Value as string);

                            if (!string.IsNullOrWhiteSpace(fileName))
                            {
                                selectedFolder = selectedFolder + @"\" + fileName;
                            }
                            string newPath = Path.ChangeExtension(selectedFolder, ".pst");
                           
                            currentRow.DestinationPath = newPath;

                            // The bound row and the cell are both updated, then the grid is
                            // redrawn so the new path shows at once.
                            bindingSource.ResetBindings(false);


                            OutputPSTGrid.Rows[e.RowIndex].Cells["DestinationPath"].Value = newPath;
                            OutputPSTGrid.Refresh();
                        }
                        else
                        {
                            // If the dialog is cancelled or returns an empty path, the destination
                            // keeps its earlier value.
                            MessageBox.Show("No folder selected.", "Cancelled");
                        }
                    }
                }
                if (e.RowIndex >= 0 && OutputPSTGrid.Columns[e.ColumnIndex].Name == "MoveTo")
                {
                    // The row index is kept in a field because the menu's click handler runs later
                    // and receives no grid event arguments.
                    _selectedRowIndex = e.RowIndex;

                    Rectangle cellRect = OutputPSTGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                    // The menu opens at the cell's lower-left corner, converted from grid
                    // coordinates to the screen coordinates that Show expects.
                    Point location = OutputPSTGrid.PointToScreen(new Point(cellRect.X, cellRect.Y + cellRect.Height));
                    editMenu.Show(location);

                    // Clearing the current cell and cancelling any edit keep the MoveTo cell from
                    // staying selected while the menu is open.
                    OutputPSTGrid.CurrentCell = null;

                    OutputPSTGrid.EndEdit();
                    OutputPSTGrid.CancelEdit();
                }

            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }
        }

        /// <summary>
        /// Applies a MoveTo choice to the row that CellClick saved: it either resets the row to
        /// "Click to specify" or asks for a custom folder name.
        /// </summary>
        private void OnMenuItemClicked(object sender, EventArgs e)
        {
            var menuItem = sender as ToolStripMenuItem;
            // The action is chosen by the item's text, which must match the entries that
            // InitializeOutputPSTGrid adds to editMenu.
            _selectedAction = menuItem.Text;

            if (_selectedRowIndex >= 0)
            {
                
                string source = OutputPSTGrid.Rows[_selectedRowIndex].Cells[1].Value.ToString();
                // The dialog is created before the branch so that the mapping update below can
                // read Custom_FldrName in either case. It is disposed at the end.
                CustomFolderName objCustomFolderName = new CustomFolderName(Path.GetFileName(source));

                if (_selectedAction == "Click to specify")
                {
                    // Cells[5] is the MoveTo column in the Exchange and M365 layout once Priority
                    // is at index 0.
                    OutputPSTGrid.Rows[_selectedRowIndex].Cells[5].Value = "Click to specify";

                }

                else if (_selectedAction == "Custom Folder Name")
                {
                    if (objCustomFolderName.ShowDialog() == DialogResult.OK)
                    {
                        OutputPSTGrid.Rows[_selectedRowIndex].Cells[5].Value = objCustomFolderName.Custom_FldrName;
                    }
                    else
                    {
                        // Cancelling the dialog puts the cell back to the default text.
                        OutputPSTGrid.Rows[_selectedRowIndex].Cells[5].Value = "Click to specify";
                    }
                }
                
                OutputPSTGrid.InvalidateCell(5, _selectedRowIndex);

                // Every mapping with the same source path is updated, not just the first one. An
                // empty Custom_FldrName stores the default "Click to specify".
                foreach(var row in mappingList)
                {
                    if(source == row.SourceFilePath)
                    {
                        if (!String.IsNullOrEmpty(objCustomFolderName.Custom_FldrName))
                        {
                            row.MoveToFolder = objCustomFolderName.Custom_FldrName;
                        }
                        else
                        {
                            row.MoveToFolder = "Click to specify";
                        }
                    }
                }
                // Disposed here because the dialog was not created in a using block.
                objCustomFolderName.Dispose();


            }

        }

        private void OutputPSTGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (OutputPSTGrid.Columns[e.ColumnIndex].Name == "OutputPSTName")
            {
                var newFileName = $"{OutputPSTGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString()}";
            }

        }
        private void CancelButtonJobForm_Click(object sender, EventArgs e)
        {
            // The Cancel result tells the caller that the wizard closed without creating a job.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Gathers the wizard's settings into GlobalApp.mCurrentJob, checks that a folder type is
        /// selected, then updates an existing job or inserts a new one.
        /// </summary>
        private void FinishButtonJobForm_Click(object sender, EventArgs e)
        {
            // The database check runs before the last job ID is read.
            databaseClass.CheckDB();

            int newJobId = 0;

            // Example: a stored last ID of "41" gives job ID 42, and a null result gives 1.
            // int.Parse throws if the stored text is not numeric.
            string lastjobId = databaseClass.GetLastJobIdIfDbExists(databaseClass.dbPath);

            if (lastjobId != null)
            {
                newJobId = int.Parse(lastjobId);
                newJobId++;
            }
            else
            {
                newJobId = 1;
            }

            GlobalApp.mCurrentJob.lastjobId = newJobId.ToString();
            GlobalApp.mCurrentJob.CurrentJobId = newJobId; 
            // A modal form whose DialogResult is not None closes when this handler returns. The
            // rejecting paths below set None again to keep the wizard open.
            DialogResult = DialogResult.OK;



            // With auto registration, the individual service keeps only the connection's access
            // token, while the global admin service copies the auto-registered app details from
            // GlobalApp and also marks manual registration as "1".
            if (M365AutoRegisteration)
            {
                if (M365IndividualService)
                {
                    GlobalApp.mCurrentJob.IndividualServiceToken = connection.AccessToken.ToString();
                }
                else if (M365GlobalAdminService)
                {
                    GlobalApp.mCurrentJob.M365Email = GlobalApp.Auto_SourceAppEmailID;
                    GlobalApp.mCurrentJob.targetType = "Microsoft 365";
                    GlobalApp.mCurrentJob.ClientId = GlobalApp.Auto_SourceappId;
                    GlobalApp.mCurrentJob.TenantId = GlobalApp.Auto_SourcetenantId;
                    GlobalApp.mCurrentJob.EncryptSecretM365 = GlobalApp.Auto_SourceclientSecretValue;
                    GlobalApp.mCurrentJob.M365MannualRegistration = "1";
                }
                GlobalApp.mCurrentJob.M365AutoRegistration = "1";
            }

            else if (M365MannualRegistration)
            {
                // Manual registration stores the connection's token and marks manual "1" and auto
                // "0".
                GlobalApp.mCurrentJob.GlobalServiceToken = connection.AccessToken.ToString();
                GlobalApp.mCurrentJob.M365MannualRegistration = "1";
                GlobalApp.mCurrentJob.M365AutoRegistration = "0";

            }

            // The source type is written only when SingleorMultipleRadio is checked.
            // chksourceadmin is set to "1" only for a single mailbox with admin login and is never
            // reset here.
            if (SingleorMultipleRadio.Checked)
            {
                if (MultipleMailboxRadio.Checked == false)
                {
                    GlobalApp.mCurrentJob.sourceType = "Single Mailbox";
                    if (ExAdminLoginChkBox.Checked)
                    {
                        GlobalApp.mCurrentJob.chksourceadmin = "1";
                    }
                }
                else
                {
                    GlobalApp.mCurrentJob.sourceType = "Multiple Mailbox";
                }
            }


            // InputTypeCSV is only set to 1 here; it is not cleared when the CSV option is off.
            if (CSVOptionRadio.Checked)
            {
                GlobalApp.mCurrentJob.InputTypeCSV = 1;
            }


            if (ExchangeTargetRadio.Checked)
            {
                // ConnType is "1" with autodiscover and "2" without it in both branches. When
                // editing (flag 1), the stored email, password and address are left as they are.
                if (beditButtonFlag == 1)
                {
                    if (ExAutoDiscoverCheck)
                    {
                        GlobalApp.mCurrentJob.ConnType = "1";
                    }
                    else
                    {
                        GlobalApp.mCurrentJob.ConnType = "2";
                    }
                }
                else
                {
                    if (ExAutoDiscoverCheck)
                    {
                        GlobalApp.mCurrentJob.ConnType = "1";
                    }
                    else
                    {
                        GlobalApp.mCurrentJob.ConnType = "2";
                    }
                    GlobalApp.mCurrentJob.ExEmail = ExEmail;
                    GlobalApp.mCurrentJob.targetType = "Exchange Server";
                    GlobalApp.mCurrentJob.EncryptPassEX = ExPassword;
                    GlobalApp.mCurrentJob.ExIP = ExIP;
                }
            }

            else if (M365TargetRadio.Checked)
            {
                // New M365 jobs copy the entered credentials; an edited job keeps the ones it has.
                if (beditButtonFlag != 1)
                {
                    GlobalApp.mCurrentJob.M365Email = M365Email;
                    GlobalApp.mCurrentJob.targetType = "Microsoft 365";
                    GlobalApp.mCurrentJob.ClientId = ClientId;
                    GlobalApp.mCurrentJob.TenantId = TenantId;
                    GlobalApp.mCurrentJob.EncryptSecretM365 = SecretValue;

                }
                
            }

            else
            {
                // Any choice other than Exchange or M365 is saved as a PST target, with AutoSplit
                // taken from checkBox1.
                GlobalApp.mCurrentJob.targetType = "PST";
                GlobalApp.mCurrentJob.TargetLocation = "Yes";

                if (checkBox1.Checked)
                {
                    GlobalApp.mCurrentJob.AutoSplit = 1;
                }
                else
                {
                    GlobalApp.mCurrentJob.AutoSplit = 0;
                }
            }

            GlobalApp.mCurrentJob.CreateDate = DateTime.Now.ToString();

            // DateFilter is 1 to 4 according to the selected radio, and only the dates that mode
            // uses are set.
            if (FilterMigrateAllRadio.Checked)
            {
                GlobalApp.mCurrentJob.DateFilter = 1;
            }
            else if (MigrateolderthanRadio.Checked)
            {
                GlobalApp.mCurrentJob.DateFilter = 2;
                GlobalApp.mCurrentJob.StartDate = dateTimePicker1.Value.Date;
            }
            else if (MigrateitemsnotolderthanRadio.Checked)
            {
                GlobalApp.mCurrentJob.DateFilter = 3;
                GlobalApp.mCurrentJob.StartDate = dateTimePicker2.Value.Date;
            }
            else if (SpecificfilterRadio.Checked)
            {
                GlobalApp.mCurrentJob.DateFilter = 4;
                GlobalApp.mCurrentJob.StartDate = dateTimePicker3.Value.Date;
                // The end is the last tick of the picked day: one day is added and one tick
                // removed, so items from any time that day fall inside the range.
                GlobalApp.mCurrentJob.EndDate = dateTimePicker4.Value.Date.AddDays(1).AddTicks(-1);
            }

            // Each folder-type checkbox maps to 1 when checked and 0 otherwise.
            if (EmailChkbox.Checked)
                GlobalApp.mCurrentJob.EmailFilter = 1;
            else
                GlobalApp.mCurrentJob.EmailFilter = 0;

            if (ContactChckBox.Checked)
                GlobalApp.mCurrentJob.ContactFilter = 1;
            else
                GlobalApp.mCurrentJob.ContactFilter = 0;

            if (CalanderChkBox.Checked)
                GlobalApp.mCurrentJob.CalenderFilter = 1;
            else
                GlobalApp.mCurrentJob.CalenderFilter = 0;
            if (TasksChkBox.Checked)
                GlobalApp.mCurrentJob.TaskFilter = 1;
            else
                GlobalApp.mCurrentJob.TaskFilter = 0;
            if (NoteschckBox.Checked)
                GlobalApp.mCurrentJob.NotesFilter = 1;
            else
                GlobalApp.mCurrentJob.NotesFilter = 0;
            if (JournalchckBox.Checked)
                GlobalApp.mCurrentJob.JournalFilter = 1;
            else
                GlobalApp.mCurrentJob.JournalFilter = 0;
            if (JunkChckBox.Checked)
                GlobalApp.mCurrentJob.JunkEmailFilter = 1;
            else
                GlobalApp.mCurrentJob.JunkEmailFilter = 0;
            if (DeletedChckBox.Checked)
                GlobalApp.mCurrentJob.DeletedFilter = 1;
            else
                GlobalApp.mCurrentJob.DeletedFilter = 0;
            if (DraftChckBox.Checked)
                GlobalApp.mCurrentJob.DraftFilter = 1;
            else
                GlobalApp.mCurrentJob.DraftFilter = 0;

            // Check if none of the folder checkboxes are ticked
            if (!EmailChkbox.Checked &&
                !ContactChckBox.Checked &&
                !CalanderChkBox.Checked &&
                !TasksChkBox.Checked &&
                !NoteschckBox.Checked &&
                !JournalchckBox.Checked &&
                !JunkChckBox.Checked &&
                !DeletedChckBox.Checked &&
                !DraftChckBox.Checked)
            {
                // The check runs after all fields are written, so a rejected Finish leaves those
                // values in GlobalApp.mCurrentJob without saving the job.
                MessageForm messageForm = new MessageForm(iconstyle: 2, txtHeading: "Folder type filter", message: "At least one folder type must be selected to proceed.");
                messageForm.ShowDialog();

                DialogResult = DialogResult.None;
                return;
            }


            // A new JobGUID is made on every Finish that passes the check, edits included.
            GlobalApp.mCurrentJob.MaxConcourncey = maxConcurency;
            GlobalApp.mCurrentJob.JobGUID = Guid.NewGuid().ToString();
            // A job that could not be stored keeps the wizard open, as a failed check does.
            if (beditButtonFlag == 1)
            {
                // The edit path updates the existing job record and writes no mapping rows.
                if (!databaseClass.UpdateJobDetails(GlobalApp.mCurrentJob)) { DialogResult = DialogResult.None; return; }
                Close();
                return;
            }
            // A new job is stored only when job_name is set. With an empty name, nothing is
            // inserted and the form still closes with OK.
            if (!string.IsNullOrEmpty(job_name))
            {
                GlobalApp.mCurrentJob.JobState = "3";
                if (!databaseClass.InsertJobData(GlobalApp.mCurrentJob)) { DialogResult = DialogResult.None; return; }
                // Mapping rows are written only after the job row has been inserted.
                databaseClass.InsertMappingData(GlobalApp.mCurrentJob);
            }
            Close();
        }

        private void LoadTargetMailbxCSVBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // The user list is replaced, not added to, once the file gives an address. Only rows
                // with at least three columns and a non-empty third value give one.
                bTargetMailboxCsv = true;
                List<EmailAddress> csvUsers = new List<EmailAddress>();
                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
    
                    openFileDialog.Filter = "CSV files (*.csv)|*.csv";
                    openFileDialog.Multiselect = false;
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        using (StreamReader reader = new StreamReader(openFileDialog.FileName))
                        {
                            // The first line is treated as a header and skipped.
                            string header = reader.ReadLine();
                            while (!reader.EndOfStream)
                            {
                                var line = reader.ReadLine();
                                // A plain comma split does not handle quoted fields, so a quoted
                                // value that contains a comma is cut into parts.
                                var values = line.Split(',');

                                if (values.Length >= 3)
                                {
                                    // Addresses are taken only while the Exchange or M365
                                    // connection flag is set. values[2] is added through
                                    // EmailAddress's conversion from string.
                                    if (Exconn)
                                    {
                                        if(!String.IsNullOrEmpty(values[2]))
                                        {
                                            csvUsers.Add(values[2]);
                                        }
                                        
                                    }
                                    else if (M365Conn)
                                    {
                                        if (!String.IsNullOrEmpty(values[2]))
                                        {
                                            csvUsers.Add(values[2]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A cancelled dialog or a file with no usable rows leaves allUsers as it was.
                    // Only a non-empty result reloads and restyles the mailbox list grid.
                    if (csvUsers.Count > 0)
                    {
                        allUsers = csvUsers;
                        LoadMailboxesToGrid();
                        StyleMailboxListGrid();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors such as an unreadable file are logged with a prefix and not shown to the
                // user.
                LogManager.Logs("Error in loading CSV : " + ex.Message);
            }
        }
    }
}
