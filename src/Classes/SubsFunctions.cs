/*
 * Helpers for a WinForms app: one formats a DataGridView based on its column names, two show modal
 * text-input dialogs, and three turn a five-field cron string into a Spanish sentence, with two
 * private lookups for month and weekday names. VarGlobals holds process-wide settings whose paths
 * come from the executable's location. The helpers share no state and can be called in any order.
 * The two dialogs build and dispose their own form on each call and hand the typed text back
 * through a ref parameter.
 */
using System.Text;

namespace PriroLio.Classes;

public static class SubsFunctions
{
  /// <summary>
  /// Sets the grid to read-only, single full-row selection, and then styles each column by its
  /// name. Names are matched case-insensitively and any column not listed is left alone. Any
  /// exception is swallowed, so a failure partway through leaves the grid only partly formatted and
  /// gives no error.
  /// </summary>
  public static void DgvFormat(DataGridView dgv, bool values = false)
    {
        try
        {
            dgv.ReadOnly = true;
            dgv.AllowUserToAddRows = false;
            dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgv.MultiSelect = false;
            dgv.AllowUserToResizeColumns = true;
            dgv.AllowUserToResizeRows = false;
            dgv.AdvancedCellBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.Single;
            dgv.AdvancedCellBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.Single;
            dgv.AdvancedCellBorderStyle.Bottom = DataGridViewAdvancedCellBorderStyle.None;
            dgv.AdvancedCellBorderStyle.Top = DataGridViewAdvancedCellBorderStyle.None;

            // RowTemplate only shapes rows created after this point, so call this before the grid
            // is filled to get the 20-pixel fixed-height rows.
            dgv.RowTemplate.ReadOnly = false;
            dgv.RowTemplate.Height  = 20;
            dgv.RowTemplate.Resizable = DataGridViewTriState.False;

            dgv.RowsDefaultCellStyle.Font = new Font("Consolas", 8, FontStyle.Regular);
            dgv.RowHeadersDefaultCellStyle.Font = new Font("Consolas", 8, FontStyle.Regular);
            dgv.RowHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            dgv.RowHeadersVisible = false;
            dgv.RowHeadersWidth = 55;
            dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dgv.ColumnHeadersVisible = true;
            // The alternating style is layered over RowsDefaultCellStyle, so every second row
            // keeps the Consolas font but gets the GreenYellow background.
            dgv.AlternatingRowsDefaultCellStyle = new DataGridViewCellStyle { BackColor = Color.GreenYellow };

            // Resetting DisplayIndex to Index shows the columns in collection order and undoes any
            // earlier reordering, whether by the user or in code.
            foreach (DataGridViewColumn column in dgv.Columns)
            {
                // sort columns
                column.DisplayIndex = column.Index;
            }

            foreach (DataGridViewColumn column in dgv.Columns)
            {
                // Lowercasing lets a bound property named ExecuteAt or executeAt both reach the
                // "executeat" case.
                switch (column.Name.ToLower())
                {
                    case "id":
                        // The column is hidden, but its width and alignment are still set so it
                        // looks consistent if code makes it visible again.
                        column.Visible = false;
                        column.HeaderText = "id";
                        column.Width = 30;
                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        break;

                    case "isenabled":
                        column.HeaderText = "ac";
                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        column.Width = 25;

                        break;

                    case "name":
                        column.HeaderText = "nombre";
                        column.Width = 110;
                        break;

                    case "path":
                        column.HeaderText = "ruta";
                        column.Width = 250;
                        break;

                    case "arguments":
                        column.HeaderText = "argumentos";
                        column.Width = 200;
                        break;

                    case "tasktype":
                        column.HeaderText = "t";
                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        column.Width = 20;
                        break;

                    case "executeat":
                        column.HeaderText = "hora";
                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        // The format only affects values that accept a custom format string. For
                        // example, a DateTime of 14:05:30 shows as "14:05".
                        column.DefaultCellStyle.Format = "HH:mm";
                        column.Width = 45;
                        break;

                    case "intervalinminutes":
                        column.HeaderText = "int";
                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        column.Width = 30;
                        break;

                    case "skiptime":
                        column.HeaderText = "s";
                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        column.Width = 20;
                        break;

                    case "skipstarttime":
                        column.HeaderText = "ini";
                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        column.DefaultCellStyle.Format = "HH:mm";
                        column.Width = 45;
                        break;

                    case "skipendtime":
                        column.HeaderText = "fin";
                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        column.DefaultCellStyle.Format = "HH:mm";
                        column.Width = 45;
                        break;

                    case "createdat":
                        column.HeaderText = "creado";
                        column.Width = 128;
                        column.DefaultCellStyle.Format = "yyyy/MM/dd HH:mm:ss";
                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        break;

                    case "lastexecutedat":
                        column.HeaderText = "ultima execucion";
                        column.Width = 128;
                        column.DefaultCellStyle.Format = "yyyy/MM/dd HH:mm:ss";
                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        break;

                    case "lastexecutedstatus":
                        column.HeaderText = "e";
                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        column.Width = 20;
                        break;

                    default:
                        break;
                }
            }
            // Clearing the selection keeps the grid from showing its first row as selected right
            // after binding.
            dgv.ClearSelection();
            dgv.Refresh();
            
        }
        catch (Exception)
        {
            // ignore
        }
    }

    /// <summary>
    /// The ref argument fills the text box, and the box's text is written back whether the user
    /// pressed OK or Cancel. Callers must check the returned DialogResult before they trust the
    /// value.
    /// </summary>
    public static DialogResult ShowInputDialog(ref string input)
    {
        // The 200x70 client size drives the layout: the text box is 190 wide with a 5-pixel
        // margin, and the buttons sit at y=39.
        Size size = new Size(200, 70);
        using Form inputBox = new Form
        {
            FormBorderStyle = FormBorderStyle.FixedDialog,
            ClientSize = size,
            Text = "Name"
        };

        TextBox textBox = new TextBox
        {
            Size = new Size(size.Width - 10, 23),
            Location = new Point(5, 5),
            Text = input
        };
        inputBox.Controls.Add(textBox);

        // With a client width of 200, OK sits at x=40 and Cancel at x=120. Each is 75 wide, which
        // leaves a 5-pixel gap between them and at the right edge.
        Button okButton = new Button
        {
            DialogResult = DialogResult.OK,
            Name = "okButton",
            Size = new Size(75, 23),
            Text = "&OK",
            Location = new Point(size.Width - 80 - 80, 39)
        };
        inputBox.Controls.Add(okButton);

        Button cancelButton = new Button
        {
            DialogResult = DialogResult.Cancel,
            Name = "cancelButton",
            Size = new Size(75, 23),
            Text = "&Cancel",
            Location = new Point(size.Width - 80, 39)
        };
        inputBox.Controls.Add(cancelButton);

        // AcceptButton and CancelButton let Enter and Escape close the dialog with OK and Cancel.
        inputBox.AcceptButton = okButton;
        inputBox.CancelButton = cancelButton;

        // ShowDialog blocks until a button is pressed or the form is closed. The text is read
        // afterwards, while the form is not yet disposed, because the using declaration disposes
        // it only when the method returns.
        DialogResult result = inputBox.ShowDialog();
        input = textBox.Text;
        return result;
    }

    /// <summary>
    /// Works like ShowInputDialog, adding a prompt label and optional masked input, and writes the
    /// text back through value on any result.
    /// </summary>
    public static DialogResult InputBox(string title, string promptText, ref string value, bool password = false)
    {
        using Form form = new Form();
        Label label = new Label();
        TextBox textBox = new TextBox();
        Button buttonOk = new Button();
        Button buttonCancel = new Button();

        form.Text = title;
        label.Text = promptText;
        textBox.Text = value;
        buttonOk.Text = "OK";
        buttonCancel.Text = "Cancel";
        buttonOk.DialogResult = DialogResult.OK;
        buttonCancel.DialogResult = DialogResult.Cancel;

        label.SetBounds(9, 20, 372, 13);
        textBox.SetBounds(12, 36, 372, 20);
        buttonOk.SetBounds(228, 72, 75, 23);
        buttonCancel.SetBounds(309, 72, 75, 23);

        label.AutoSize = true;
        // The text box keeps its default Top|Left anchor and gains Right, so it stretches or
        // shrinks when the width is corrected below.
        textBox.Anchor = textBox.Anchor | AnchorStyles.Right;
        buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

        form.ClientSize = new Size(396, 107);
        form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
        // The width is recalculated only after the controls are added, because the AutoSize
        // label's Right depends on the prompt text. If the label ends at x=250, the width becomes
        // max(300, 260) = 300. Shrinking from 396 narrows the text box from 372 to 276 and moves
        // both right-anchored buttons 96 pixels left.
        form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
        form.FormBorderStyle = FormBorderStyle.FixedDialog;
        form.StartPosition = FormStartPosition.CenterScreen;
        form.MinimizeBox = false;
        form.MaximizeBox = false;
        form.AcceptButton = buttonOk;
        form.CancelButton = buttonCancel;

        if (password)
        {
            // Only the display is masked; the text written back to value is the actual input.
            textBox.UseSystemPasswordChar = true;
        }

        DialogResult dialogResult = form.ShowDialog();
        value = textBox.Text;
        return dialogResult;
    }

    public static string ConvertCronToText(string cronExpression)
    {
        string[] parts = cronExpression.Split(' ');

        string minutes = parts[0];
        string hours = parts[1];
        string days = parts[2];
        string months = parts[3];
        string daysOfWeek = parts[4];

        string min = (minutes == "*") ? "" : $"con {minutes} minutos";
        string hour = (hours == "*") ? "cada hora" : $"a las {hours} horas";
        string day = (days == "*") ? "todos los días" : $"el día {days}";
        string month = (months == "*") ? "todos los meses" : $"del mes {months}";
        string dayOfWeek = (daysOfWeek == "*") ? "todos los días de la semana" : $"el día {daysOfWeek} de la semana";

        // Understand and translate step values
        if (minutes.StartsWith("*/"))
        {
            min = $"cada {minutes.TrimStart('*', '/')} minutos";
        }
        if (hours.StartsWith("*/"))
        {
            hour = $"cada {hours.TrimStart('*', '/')} horas";
        }
        if (days.StartsWith("*/"))
        {
            day = $"cada {days.TrimStart('*', '/')} días";
        }
        if (months.StartsWith("*/"))
        {
            month = $"cada {months.TrimStart('*', '/')} meses";
        }
        if (daysOfWeek.StartsWith("*/"))
        {
            dayOfWeek = $"cada {daysOfWeek.TrimStart('*', '/')} días de la semana";
        }

        // Adjust for combined cases
        if (hours != "*" && minutes != "*")
        {
            return $"{hour} {min}, {day}, {month}, {dayOfWeek}";
        }

        return $"{min} de {hour}, {day}, {month}, {dayOfWeek}";
    }

    public static string CronToText(string cronExpression)
    {
        string[] parts = cronExpression.Split(' ');

        string minutes = parts[0];
        string hours = parts[1];
        string days = parts[2];
        string months = parts[3];
        string daysOfWeek = parts[4];

        string min = (minutes == "*") ? "" : $"con {minutes} minutos";
        string hour = (hours == "*") ? "" : $"a las {hours} horas";
        string day = (days == "*") ? "todos los días" : $"el día {days}";
        string month = (months == "*") ? "todos los meses" : $"en el mes {months}";
        string dayOfWeek = (daysOfWeek == "*") ? "todos los días de la semana" : $"en el día {daysOfWeek} de la semana";

        return $"{hour} {min}, {day}, {month}, {dayOfWeek}".Trim(' ', ',');
    }

    public static string TranslateCronToText(string cronExpression)
    {
        string[] parts = cronExpression.Split(' ');

        if (parts.Length != 5)
        {
            throw new ArgumentException("Invalid CRON expression.");
        }

        string minutes = parts[0];
        string hours = parts[1];
        string daysOfMonth = parts[2];
        string months = parts[3];
        string daysOfWeek = parts[4];

        StringBuilder translation = new StringBuilder();

        // Translate minutes
        if (minutes == "*")
            translation.Append("cada minuto");
        else if (minutes.Contains("*/"))
            translation.Append($"cada {minutes.Replace("*/", "")} minutos");
        else
            translation.Append($"a los {minutes} minutos");

        // Translate hours
        if (hours == "*")
            translation.Append(" de cada hora");
        else if (hours.Contains("*/"))
            translation.Append($" cada {hours.Replace("*/", "")} horas");
        else
            translation.Append($" a las {hours} horas");

        // Translate days of the month
        if (daysOfMonth == "*")
            translation.Append(", todos los días");
        else if (daysOfMonth.Contains("*/"))
            translation.Append($", cada {daysOfMonth.Replace("*/", "")} días del mes");
        else
            translation.Append($", el día {daysOfMonth} de cada mes");

        // Translate months
        if (months == "*")
            translation.Append(", todos los meses");
        else if (months.Contains("*/"))
            translation.Append($", cada {months.Replace("*/", "")} meses");
        else
            translation.Append($", en el mes {TranslateMonth(months)}");

        // Translate days of the week
        if (daysOfWeek == "*")
            translation.Append(", todos los días de la semana");
        else if (daysOfWeek.Contains("*/"))
            translation.Append($", cada {daysOfWeek.Replace("*/", "")} días de la semana");
        else
            translation.Append($", el {TranslateDayOfWeek(daysOfWeek)}");

        // The result always starts with the minutes phrase, so Trim only has surrounding
        // whitespace to remove.
        return translation.ToString().Trim();
    }

    /// <summary>
    /// Exact string match on "1" to "12". Forms such as "01", "JAN" or lists like "1,6" fall to the
    /// default text.
    /// </summary>
    private static string TranslateMonth(string month)
    {
        switch (month)
        {
            case "1":
                return "enero";
            case "2":
                return "febrero";
            case "3":
                return "marzo";
            case "4":
                return "abril";
            case "5":
                return "mayo";
            case "6":
                return "junio";
            case "7":
                return "julio";
            case "8":
                return "agosto";
            case "9":
                return "septiembre";
            case "10":
                return "octubre";
            case "11":
                return "noviembre";
            case "12":
                return "diciembre";
            default:
                return "mes inválido";
        }
    }

    /// <summary>
    /// Maps 0 to domingo through 6 to sábado. Anything else, including "7" and names like "MON",
    /// gives the default text.
    /// </summary>
    private static string TranslateDayOfWeek(string dayOfWeek)
    {
        switch (dayOfWeek)
        {
            case "0":
                return "domingo";
            case "1":
                return "lunes";
            case "2":
                return "martes";
            case "3":
                return "miércoles";
            case "4":
                return "jueves";
            case "5":
                return "viernes";
            case "6":
                return "sábado";
            default:
                return "día inválido";
        }
    }
}

/// <summary>
/// Static settings shared by the whole process. The path fields are computed once, the first time
/// the class is touched, and every member can be reassigned by any code.
/// </summary>
internal class VarGlobals
{
    // default values for globals
    static public string AppName = Path.GetFileNameWithoutExtension(Environment.ProcessPath);
    /// <summary>
    /// The trailing separator is trimmed so that GetParent moves up one folder. Without it,
    /// GetParent of "C:\app\bin\" returns "C:\app\bin" itself. With it, base "C:\app\bin" gives
    /// parent "C:\app" and data "C:\app\data".
    /// </summary>
    static public string BaseDirectory = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
    static public string ParentDirectory = Directory.GetParent(BaseDirectory).FullName;
    static public string DataDirectory = Path.Combine(ParentDirectory, "data");
    static public string LogDirectory = Path.Combine(ParentDirectory, "logs");
    /// <summary>
    /// The flags start false and Client, Site and ClientName start null until code assigns them.
    /// Their values last for the life of the process.
    /// </summary>
    static public bool IsProcessingEnabled { get; set; } = false;
    static public bool DbExists = false;
    static public bool LoadTasks { get; set; } = false;
    static public bool BackendPdvCheck { get; set; } = false;
    static public int? Client { get; set; }
    static public int? Site { get; set; }
    static public string? ClientName { get; set; }
}
