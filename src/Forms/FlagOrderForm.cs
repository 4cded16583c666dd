/*
 * A modal dialog that lists flag ids and lets the user move the selected one up or down with two
 * buttons. The caller fills Muids, then sets CurrentMuid, shows the form, and after OK reads Muids
 * back in the new order. OK and Cancel close the dialog through their DialogResult values, which
 * also back the Enter and Escape keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.Forms
{
    /// <summary>
    /// Lets the user change the order of the flags: the current flag moves up or down in the list.
    /// </summary>
    public class FlagOrderForm : Form
    {
        private readonly ListBox listBoxFlags = new ListBox { Name = "listBoxFlags", Location = new Point(12, 12), Size = new Size(180, 160) };
        private readonly Button buttonUp = new Button { Name = "buttonUp", Text = "Up", Location = new Point(204, 12) };
        private readonly Button buttonDown = new Button { Name = "buttonDown", Text = "Down", Location = new Point(204, 44) };
        private readonly Button buttonOk = new Button { Name = "buttonOk", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(204, 118) };
        private readonly Button buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(204, 150) };

        public FlagOrderForm()
        {
            Text = "Flag order";
            ClientSize = new Size(290, 184);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            // A step of -1 moves the flag towards index 0, the top of the list, and +1 moves it
            // towards the end.
            buttonUp.Click += (s, e) => MoveCurrent(-1);
            buttonDown.Click += (s, e) => MoveCurrent(1);
            Controls.AddRange(new Control[] { listBoxFlags, buttonUp, buttonDown, buttonOk, buttonCancel });
        }

        /// <summary>
        /// The flag ids, in flag order.
        /// </summary>
        public List<string> Muids
        {
            // The items are only ever added as strings through the setter or re-inserted by
            // MoveCurrent, so the cast holds.
            get { return listBoxFlags.Items.Cast<string>().ToList(); }
            set
            {
                listBoxFlags.Items.Clear();
                listBoxFlags.Items.AddRange(value.ToArray());
            }
        }

        /// <summary>
        /// The flag that was clicked.
        /// </summary>
        public string CurrentMuid
        {
            // Selection looks the value up among the current items, so Muids must be set first.
            set { listBoxFlags.SelectedItem = value; }
        }

        private void MoveCurrent(int step)
        {
            int index = listBoxFlags.SelectedIndex;
            // With no selection, or when the move would go past either end (for example index 0
            // with step -1), nothing changes.
            if (index < 0 || index + step < 0 || index + step >= listBoxFlags.Items.Count)
                return;
            // Remove-then-insert shifts the flag by one: for [a, b, c] with b at 1 and step 1,
            // removal gives [a, c] and inserting at 2 gives [a, c, b]. Reselecting at the new
            // index lets repeated clicks keep moving the same flag.
            var muid = listBoxFlags.Items[index];
            listBoxFlags.Items.RemoveAt(index);
            listBoxFlags.Items.Insert(index + step, muid);
            listBoxFlags.SelectedIndex = index + step;
        }
    }
}
