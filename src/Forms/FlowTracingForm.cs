/*
 * A modal dialog that asks for a flow-tracing input: a result file, a time step, a quantity and a
 * threshold. It lists the files from ResultContainer.Instance.ResultFiles. Choosing a file refills
 * the time-step and quantity lists from that file's data source and selects the first entry of
 * each. After OK the caller reads the selected indexes, the quantity object and the threshold.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.Forms
{
    /// <summary>
    /// Asks for the result file, time step, quantity and threshold of a flow tracing.
    /// </summary>
    public class FlowTracingForm : Form
    {
        /// <summary>
        /// Each list is drop-down-only, so a value can only be one of the listed items.
        /// </summary>
        private readonly ComboBox comboBoxFile = NewCombo("comboBoxFile", 12);
        private readonly ComboBox comboBoxTimeStep = NewCombo("comboBoxTimeStep", 44);
        private readonly ComboBox comboBoxQuantity = NewCombo("comboBoxQuantity", 76);
        /// <summary>
        /// The threshold is kept to three decimals within ±1,000,000.
        /// </summary>
        private readonly NumericUpDown numericThreshold = new NumericUpDown
        {
            Name = "numericThreshold", Location = new Point(110, 108), Width = 120, DecimalPlaces = 3, Minimum = -1000000, Maximum = 1000000
        };

        public FlowTracingForm()
        {
            Text = "Flow tracing";
            ClientSize = new Size(360, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            var buttonOk = new Button { Name = "buttonOk", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(190, 145) };
            var buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(272, 145) };
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            string[] captions = { "Result file", "Time step", "Quantity", "Threshold" };
            // The labels sit 32 pixels apart, at tops 15, 47, 79 and 111. Each is three pixels
            // below the control it names, at 12, 44, 76 and 108.
            for (int i = 0; i < captions.Length; i++)
            {
                Controls.Add(new Label { Text = captions[i], Location = new Point(12, 15 + 32 * i), AutoSize = true });
            }
            Controls.AddRange(new Control[] { comboBoxFile, comboBoxTimeStep, comboBoxQuantity, numericThreshold, buttonOk, buttonCancel });

            // The handler is attached before the list is filled. Selecting index 0 below therefore
            // fills the time steps and quantities for the first file. With no files all lists stay
            // empty: FileNameIndex and TimeStepIndex are -1 and DataType is null.
            comboBoxFile.SelectedIndexChanged += (s, e) => FillFileItems();
            comboBoxFile.Items.AddRange(ResultContainer.Instance.ResultFiles.Select(rf => (object)rf.ResultFilePath).ToArray());
            if (comboBoxFile.Items.Count > 0)
                comboBoxFile.SelectedIndex = 0;
        }

        /// <summary>
        /// An index into ResultContainer.Instance.ResultFiles, since the items were added in that
        /// list's order.
        /// </summary>
        public int FileNameIndex => comboBoxFile.SelectedIndex;

        /// <summary>
        /// An index into the file's GetDateTimes sequence, in the order FillFileItems added it.
        /// </summary>
        public int TimeStepIndex => comboBoxTimeStep.SelectedIndex;

        /// <summary>
        /// The items are the keys of the file's DataTypesContained, so with nothing selected this
        /// gives null instead of throwing.
        /// </summary>
        public TsItemSet DataType => comboBoxQuantity.SelectedItem as TsItemSet;

        public double Threshold => (double)numericThreshold.Value;

        private static ComboBox NewCombo(string name, int top)
        {
            return new ComboBox { Name = name, Location = new Point(110, top), Width = 238, DropDownStyle = ComboBoxStyle.DropDownList };
        }

        private void FillFileItems()
        {
            var rFile = ResultContainer.Instance.ResultFiles[FileNameIndex];
            comboBoxTimeStep.Items.Clear();
            // The old items are cleared first, so switching files never mixes the steps or
            // quantities of two files.
            comboBoxTimeStep.Items.AddRange(rFile.Datasource.GetDateTimes().Select(t => (object)t).ToArray());
            comboBoxQuantity.Items.Clear();
            comboBoxQuantity.Items.AddRange(rFile.FileProperties.DataTypesContained.Keys.Select(k => (object)k).ToArray());
            if (comboBoxTimeStep.Items.Count > 0)
                comboBoxTimeStep.SelectedIndex = 0;
            if (comboBoxQuantity.Items.Count > 0)
                comboBoxQuantity.SelectedIndex = 0;
        }
    }
}
