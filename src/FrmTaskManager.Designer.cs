namespace PriroLio
{
    partial class FrmTaskManager
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmTaskManager));
            tabControl1 = new TabControl();
            tabPage1 = new TabPage();
            executeButton = new Button();
            isEnabledCheckBox = new CheckBox();
            dupButton = new Button();
            idLabel = new Label();
            clearButton = new Button();
            groupBox2 = new GroupBox();
            executedAtLabel = new Label();
            executeAtDateTimePicker = new DateTimePicker();
            saveButton = new Button();
            newButton = new Button();
            deleteButton = new Button();
            browseButton = new Button();
            groupBox1 = new GroupBox();
            pdvMinutesNumericUpDown = new NumericUpDown();
            useBdPdvTime = new CheckBox();
            skipTimeCheckbox = new CheckBox();
            skipEndTimeDateTimePicker = new DateTimePicker();
            skipStartTimeDateTimePicker = new DateTimePicker();
            skipEndTimeLabel = new Label();
            skipStartTimeLabel = new Label();
            intervalMinutesLabel = new Label();
            intervalMinutesNumericUpDown = new NumericUpDown();
            argumentsLabel = new Label();
            pathLabel = new Label();
            taskTypeLabel = new Label();
            nameLabel = new Label();
            taskTypeComboBox = new ComboBox();
            tasksDataGridView = new DataGridView();
            argumentsTextBox = new TextBox();
            nameTextBox = new TextBox();
            pathTextBox = new TextBox();
            serviceTabPage = new TabPage();
            taskMgrButton = new Button();
            registerServiceButton = new Button();
            logsButton = new Button();
            healthButton = new Button();
            hangfireButton = new Button();
            reloadTasksButton = new Button();
            deleteTasksButton = new Button();
            showTasksButton = new Button();
            serviceStatusLabel = new Label();
            exitAppButton = new Button();
            logCountLabel = new Label();
            logClearButton = new Button();
            startConsoleAppButton = new Button();
            stopConsoleAppButton = new Button();
            loadButton = new Button();
            exeOpenFileDialog = new OpenFileDialog();
            statusTimer = new System.Windows.Forms.Timer(components);
            timeLabel = new Label();
            clockTimer = new System.Windows.Forms.Timer(components);
            versionLabel = new Label();
            backendPdvTimer = new System.Windows.Forms.Timer(components);
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pdvMinutesNumericUpDown).BeginInit();
            ((System.ComponentModel.ISupportInitialize)intervalMinutesNumericUpDown).BeginInit();
            ((System.ComponentModel.ISupportInitialize)tasksDataGridView).BeginInit();
            serviceTabPage.SuspendLayout();
            SuspendLayout();
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(serviceTabPage);
            tabControl1.Location = new Point(12, 12);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new Size(969, 367);
            tabControl1.TabIndex = 8;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(executeButton);
            tabPage1.Controls.Add(isEnabledCheckBox);
            tabPage1.Controls.Add(dupButton);
            tabPage1.Controls.Add(idLabel);
            tabPage1.Controls.Add(clearButton);
            tabPage1.Controls.Add(groupBox2);
            tabPage1.Controls.Add(saveButton);
            tabPage1.Controls.Add(newButton);
            tabPage1.Controls.Add(deleteButton);
            tabPage1.Controls.Add(browseButton);
            tabPage1.Controls.Add(groupBox1);
            tabPage1.Controls.Add(argumentsLabel);
            tabPage1.Controls.Add(pathLabel);
            tabPage1.Controls.Add(taskTypeLabel);
            tabPage1.Controls.Add(nameLabel);
            tabPage1.Controls.Add(taskTypeComboBox);
            tabPage1.Controls.Add(tasksDataGridView);
            tabPage1.Controls.Add(argumentsTextBox);
            tabPage1.Controls.Add(nameTextBox);
            tabPage1.Controls.Add(pathTextBox);
            tabPage1.Location = new Point(4, 23);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new Size(961, 340);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Tareas";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // executeButton
            // 
            executeButton.Location = new Point(422, 314);
            executeButton.Name = "executeButton";
            executeButton.Size = new Size(75, 21);
            executeButton.TabIndex = 35;
            executeButton.Text = "Ejecutar";
            executeButton.UseVisualStyleBackColor = true;
            executeButton.Click += executeButton_Click;
            // 
            // isEnabledCheckBox
            // 
            isEnabledCheckBox.AutoSize = true;
            isEnabledCheckBox.Location = new Point(579, 196);
            isEnabledCheckBox.Name = "isEnabledCheckBox";
            isEnabledCheckBox.Size = new Size(138, 18);
            isEnabledCheckBox.TabIndex = 17;
            isEnabledCheckBox.Text = "Tarea Habilitada";
            isEnabledCheckBox.UseVisualStyleBackColor = true;
            // 
            // dupButton
            // 
            dupButton.Location = new Point(341, 314);
            dupButton.Name = "dupButton";
            dupButton.Size = new Size(75, 21);
            dupButton.TabIndex = 34;
            dupButton.Text = "Duplicar";
            dupButton.UseVisualStyleBackColor = true;
            dupButton.Click += dupButton_Click;
            // 
            // idLabel
            // 
            idLabel.BorderStyle = BorderStyle.FixedSingle;
            idLabel.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            idLabel.Location = new Point(534, 195);
            idLabel.Name = "idLabel";
            idLabel.Size = new Size(35, 13);
            idLabel.TabIndex = 33;
            idLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // clearButton
            // 
            clearButton.Location = new Point(8, 314);
            clearButton.Name = "clearButton";
            clearButton.Size = new Size(75, 21);
            clearButton.TabIndex = 32;
            clearButton.Text = "Limpiar";
            clearButton.UseVisualStyleBackColor = true;
            clearButton.Click += clearButton_Click;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(executedAtLabel);
            groupBox2.Controls.Add(executeAtDateTimePicker);
            groupBox2.Location = new Point(534, 210);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(180, 124);
            groupBox2.TabIndex = 28;
            groupBox2.TabStop = false;
            // 
            // executedAtLabel
            // 
            executedAtLabel.AutoSize = true;
            executedAtLabel.Location = new Point(24, 43);
            executedAtLabel.Name = "executedAtLabel";
            executedAtLabel.Size = new Size(126, 14);
            executedAtLabel.TabIndex = 22;
            executedAtLabel.Text = "Hora de ejecucion";
            // 
            // executeAtDateTimePicker
            // 
            executeAtDateTimePicker.CustomFormat = "HH:mm";
            executeAtDateTimePicker.Format = DateTimePickerFormat.Custom;
            executeAtDateTimePicker.Location = new Point(24, 65);
            executeAtDateTimePicker.Name = "executeAtDateTimePicker";
            executeAtDateTimePicker.ShowUpDown = true;
            executeAtDateTimePicker.Size = new Size(60, 22);
            executeAtDateTimePicker.TabIndex = 6;
            // 
            // saveButton
            // 
            saveButton.Location = new Point(260, 314);
            saveButton.Name = "saveButton";
            saveButton.Size = new Size(75, 21);
            saveButton.TabIndex = 31;
            saveButton.Text = "Grabar";
            saveButton.UseVisualStyleBackColor = true;
            saveButton.Click += saveButton_Click;
            // 
            // newButton
            // 
            newButton.Location = new Point(179, 314);
            newButton.Name = "newButton";
            newButton.Size = new Size(75, 21);
            newButton.TabIndex = 30;
            newButton.Text = "Nueva";
            newButton.UseVisualStyleBackColor = true;
            newButton.Click += newButton_Click;
            // 
            // deleteButton
            // 
            deleteButton.Location = new Point(98, 314);
            deleteButton.Name = "deleteButton";
            deleteButton.Size = new Size(75, 21);
            deleteButton.TabIndex = 29;
            deleteButton.Text = "Eliminar";
            deleteButton.UseVisualStyleBackColor = true;
            deleteButton.Click += deleteButton_Click;
            // 
            // browseButton
            // 
            browseButton.BackgroundImage = (Image)resources.GetObject("browseButton.BackgroundImage");
            browseButton.BackgroundImageLayout = ImageLayout.Center;
            browseButton.Location = new Point(461, 248);
            browseButton.Name = "browseButton";
            browseButton.Size = new Size(36, 22);
            browseButton.TabIndex = 28;
            browseButton.UseVisualStyleBackColor = true;
            browseButton.Click += browseButton_Click;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(pdvMinutesNumericUpDown);
            groupBox1.Controls.Add(useBdPdvTime);
            groupBox1.Controls.Add(skipTimeCheckbox);
            groupBox1.Controls.Add(skipEndTimeDateTimePicker);
            groupBox1.Controls.Add(skipStartTimeDateTimePicker);
            groupBox1.Controls.Add(skipEndTimeLabel);
            groupBox1.Controls.Add(skipStartTimeLabel);
            groupBox1.Controls.Add(intervalMinutesLabel);
            groupBox1.Controls.Add(intervalMinutesNumericUpDown);
            groupBox1.Location = new Point(723, 197);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(204, 137);
            groupBox1.TabIndex = 27;
            groupBox1.TabStop = false;
            // 
            // pdvMinutesNumericUpDown
            // 
            pdvMinutesNumericUpDown.BorderStyle = BorderStyle.FixedSingle;
            pdvMinutesNumericUpDown.Location = new Point(152, 65);
            pdvMinutesNumericUpDown.Maximum = new decimal(new int[] { 120, 0, 0, 0 });
            pdvMinutesNumericUpDown.Name = "pdvMinutesNumericUpDown";
            pdvMinutesNumericUpDown.Size = new Size(37, 22);
            pdvMinutesNumericUpDown.TabIndex = 28;
            pdvMinutesNumericUpDown.TextAlign = HorizontalAlignment.Right;
            pdvMinutesNumericUpDown.Value = new decimal(new int[] { 5, 0, 0, 0 });
            pdvMinutesNumericUpDown.ValueChanged += pdvMinutesNumericUpDown_ValueChanged;
            // 
            // useBdPdvTime
            // 
            useBdPdvTime.AutoSize = true;
            useBdPdvTime.Location = new Point(6, 66);
            useBdPdvTime.Name = "useBdPdvTime";
            useBdPdvTime.Size = new Size(138, 18);
            useBdPdvTime.TabIndex = 27;
            useBdPdvTime.Text = "Usar hora de Pdv";
            useBdPdvTime.UseVisualStyleBackColor = true;
            useBdPdvTime.CheckedChanged += usePdvCheck_CheckedChanged;
            // 
            // skipTimeCheckbox
            // 
            skipTimeCheckbox.AutoSize = true;
            skipTimeCheckbox.Location = new Point(6, 42);
            skipTimeCheckbox.Name = "skipTimeCheckbox";
            skipTimeCheckbox.Size = new Size(166, 18);
            skipTimeCheckbox.TabIndex = 26;
            skipTimeCheckbox.Text = "No ejecutar en rango";
            skipTimeCheckbox.UseVisualStyleBackColor = true;
            skipTimeCheckbox.CheckedChanged += skipCheckbox_CheckedChanged;
            // 
            // skipEndTimeDateTimePicker
            // 
            skipEndTimeDateTimePicker.CustomFormat = "HH:mm";
            skipEndTimeDateTimePicker.Format = DateTimePickerFormat.Custom;
            skipEndTimeDateTimePicker.Location = new Point(129, 106);
            skipEndTimeDateTimePicker.Name = "skipEndTimeDateTimePicker";
            skipEndTimeDateTimePicker.ShowUpDown = true;
            skipEndTimeDateTimePicker.Size = new Size(60, 22);
            skipEndTimeDateTimePicker.TabIndex = 14;
            skipEndTimeDateTimePicker.ValueChanged += skipEndTimeDateTimePicker_ValueChanged;
            // 
            // skipStartTimeDateTimePicker
            // 
            skipStartTimeDateTimePicker.CustomFormat = "HH:mm";
            skipStartTimeDateTimePicker.Format = DateTimePickerFormat.Custom;
            skipStartTimeDateTimePicker.Location = new Point(15, 106);
            skipStartTimeDateTimePicker.Name = "skipStartTimeDateTimePicker";
            skipStartTimeDateTimePicker.ShowUpDown = true;
            skipStartTimeDateTimePicker.Size = new Size(60, 22);
            skipStartTimeDateTimePicker.TabIndex = 13;
            skipStartTimeDateTimePicker.ValueChanged += skipStartTimeDateTimePicker_ValueChanged;
            // 
            // skipEndTimeLabel
            // 
            skipEndTimeLabel.AutoSize = true;
            skipEndTimeLabel.Location = new Point(129, 91);
            skipEndTimeLabel.Name = "skipEndTimeLabel";
            skipEndTimeLabel.Size = new Size(42, 14);
            skipEndTimeLabel.TabIndex = 25;
            skipEndTimeLabel.Text = "Final";
            // 
            // skipStartTimeLabel
            // 
            skipStartTimeLabel.AutoSize = true;
            skipStartTimeLabel.Location = new Point(15, 91);
            skipStartTimeLabel.Name = "skipStartTimeLabel";
            skipStartTimeLabel.Size = new Size(49, 14);
            skipStartTimeLabel.TabIndex = 24;
            skipStartTimeLabel.Text = "Inicio";
            // 
            // intervalMinutesLabel
            // 
            intervalMinutesLabel.AutoSize = true;
            intervalMinutesLabel.Location = new Point(6, 17);
            intervalMinutesLabel.Name = "intervalMinutesLabel";
            intervalMinutesLabel.Size = new Size(119, 14);
            intervalMinutesLabel.TabIndex = 23;
            intervalMinutesLabel.Text = "Intervalo en min";
            // 
            // intervalMinutesNumericUpDown
            // 
            intervalMinutesNumericUpDown.BorderStyle = BorderStyle.FixedSingle;
            intervalMinutesNumericUpDown.Location = new Point(152, 15);
            intervalMinutesNumericUpDown.Maximum = new decimal(new int[] { 120, 0, 0, 0 });
            intervalMinutesNumericUpDown.Name = "intervalMinutesNumericUpDown";
            intervalMinutesNumericUpDown.Size = new Size(37, 22);
            intervalMinutesNumericUpDown.TabIndex = 15;
            intervalMinutesNumericUpDown.TextAlign = HorizontalAlignment.Right;
            intervalMinutesNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // argumentsLabel
            // 
            argumentsLabel.AutoSize = true;
            argumentsLabel.Location = new Point(9, 275);
            argumentsLabel.Name = "argumentsLabel";
            argumentsLabel.Size = new Size(77, 14);
            argumentsLabel.TabIndex = 21;
            argumentsLabel.Text = "Argumentos";
            // 
            // pathLabel
            // 
            pathLabel.AutoSize = true;
            pathLabel.Location = new Point(9, 236);
            pathLabel.Name = "pathLabel";
            pathLabel.Size = new Size(35, 14);
            pathLabel.TabIndex = 20;
            pathLabel.Text = "Ruta";
            // 
            // taskTypeLabel
            // 
            taskTypeLabel.AutoSize = true;
            taskTypeLabel.Location = new Point(309, 197);
            taskTypeLabel.Name = "taskTypeLabel";
            taskTypeLabel.Size = new Size(35, 14);
            taskTypeLabel.TabIndex = 19;
            taskTypeLabel.Text = "Tipo";
            // 
            // nameLabel
            // 
            nameLabel.AutoSize = true;
            nameLabel.Location = new Point(9, 197);
            nameLabel.Name = "nameLabel";
            nameLabel.Size = new Size(49, 14);
            nameLabel.TabIndex = 18;
            nameLabel.Text = "Nombre";
            // 
            // taskTypeComboBox
            // 
            taskTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            taskTypeComboBox.FormattingEnabled = true;
            taskTypeComboBox.Items.AddRange(new object[] { "Tarea Programada", "Verificacion de Proceso", "Verificacion de Backend", "Ejecucion Al Inicio" });
            taskTypeComboBox.Location = new Point(306, 210);
            taskTypeComboBox.Name = "taskTypeComboBox";
            taskTypeComboBox.Size = new Size(191, 22);
            taskTypeComboBox.TabIndex = 16;
            taskTypeComboBox.SelectedIndexChanged += taskTypeComboBox_SelectedIndexChanged;
            // 
            // tasksDataGridView
            // 
            tasksDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            tasksDataGridView.Location = new Point(6, 6);
            tasksDataGridView.Name = "tasksDataGridView";
            tasksDataGridView.Size = new Size(949, 174);
            tasksDataGridView.TabIndex = 0;
            tasksDataGridView.CellClick += tasksDataGridView_CellClick;
            tasksDataGridView.CellFormatting += tasksDataGridView_CellFormatting;
            tasksDataGridView.DataBindingComplete += tasksDataGridView_DataBindingComplete;
            tasksDataGridView.RowEnter += tasksDataGridView_RowEnter;
            tasksDataGridView.SelectionChanged += tasksDataGridView_SelectionChanged;
            // 
            // argumentsTextBox
            // 
            argumentsTextBox.Location = new Point(6, 288);
            argumentsTextBox.Name = "argumentsTextBox";
            argumentsTextBox.Size = new Size(491, 22);
            argumentsTextBox.TabIndex = 4;
            // 
            // nameTextBox
            // 
            nameTextBox.Location = new Point(6, 210);
            nameTextBox.Name = "nameTextBox";
            nameTextBox.Size = new Size(294, 22);
            nameTextBox.TabIndex = 2;
            // 
            // pathTextBox
            // 
            pathTextBox.Location = new Point(6, 249);
            pathTextBox.Name = "pathTextBox";
            pathTextBox.Size = new Size(449, 22);
            pathTextBox.TabIndex = 3;
            // 
            // serviceTabPage
            // 
            serviceTabPage.Controls.Add(taskMgrButton);
            serviceTabPage.Controls.Add(registerServiceButton);
            serviceTabPage.Controls.Add(logsButton);
            serviceTabPage.Controls.Add(healthButton);
            serviceTabPage.Controls.Add(hangfireButton);
            serviceTabPage.Controls.Add(reloadTasksButton);
            serviceTabPage.Controls.Add(deleteTasksButton);
            serviceTabPage.Controls.Add(showTasksButton);
            serviceTabPage.Controls.Add(serviceStatusLabel);
            serviceTabPage.Controls.Add(exitAppButton);
            serviceTabPage.Controls.Add(logCountLabel);
            serviceTabPage.Controls.Add(logClearButton);
            serviceTabPage.Controls.Add(startConsoleAppButton);
            serviceTabPage.Controls.Add(stopConsoleAppButton);
            serviceTabPage.Location = new Point(4, 23);
            serviceTabPage.Name = "serviceTabPage";
            serviceTabPage.Size = new Size(961, 340);
            serviceTabPage.TabIndex = 2;
            serviceTabPage.Text = "Servicio";
            serviceTabPage.UseVisualStyleBackColor = true;
            serviceTabPage.Click += serviceTabPage_Click;
            // 
            // taskMgrButton
            // 
            taskMgrButton.Font = new Font("Consolas", 8.25F);
            taskMgrButton.Location = new Point(696, 288);
            taskMgrButton.Name = "taskMgrButton";
            taskMgrButton.Size = new Size(20, 24);
            taskMgrButton.TabIndex = 22;
            taskMgrButton.Text = "T";
            taskMgrButton.UseVisualStyleBackColor = true;
            taskMgrButton.Click += taskMgrButton_Click;
            // 
            // registerServiceButton
            // 
            registerServiceButton.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            registerServiceButton.Location = new Point(413, 288);
            registerServiceButton.Name = "registerServiceButton";
            registerServiceButton.Size = new Size(76, 42);
            registerServiceButton.TabIndex = 21;
            registerServiceButton.Text = "Registrar Servicio";
            registerServiceButton.UseVisualStyleBackColor = true;
            registerServiceButton.Click += registerServiceButton_Click;
            // 
            // logsButton
            // 
            logsButton.Font = new Font("Consolas", 8.25F);
            logsButton.Location = new Point(675, 288);
            logsButton.Name = "logsButton";
            logsButton.Size = new Size(20, 24);
            logsButton.TabIndex = 20;
            logsButton.Text = "L";
            logsButton.UseVisualStyleBackColor = true;
            logsButton.Click += logsButton_Click;
            // 
            // healthButton
            // 
            healthButton.Font = new Font("Consolas", 8.25F);
            healthButton.Location = new Point(573, 288);
            healthButton.Name = "healthButton";
            healthButton.Size = new Size(96, 24);
            healthButton.TabIndex = 19;
            healthButton.Text = "Healthcheck";
            healthButton.UseVisualStyleBackColor = true;
            healthButton.Click += healthButton_Click;
            // 
            // hangfireButton
            // 
            hangfireButton.Font = new Font("Consolas", 8.25F);
            hangfireButton.Location = new Point(495, 288);
            hangfireButton.Name = "hangfireButton";
            hangfireButton.Size = new Size(72, 24);
            hangfireButton.TabIndex = 18;
            hangfireButton.Text = "Hangfire";
            hangfireButton.UseVisualStyleBackColor = true;
            hangfireButton.Click += hangfireButton_Click;
            // 
            // reloadTasksButton
            // 
            reloadTasksButton.Font = new Font("Consolas", 8.25F);
            reloadTasksButton.Location = new Point(331, 287);
            reloadTasksButton.Name = "reloadTasksButton";
            reloadTasksButton.Size = new Size(76, 42);
            reloadTasksButton.TabIndex = 17;
            reloadTasksButton.Text = "Recargas Tareas";
            reloadTasksButton.UseVisualStyleBackColor = true;
            reloadTasksButton.Click += reloadTasksButton_Click;
            // 
            // deleteTasksButton
            // 
            deleteTasksButton.Font = new Font("Consolas", 8.25F);
            deleteTasksButton.Location = new Point(249, 287);
            deleteTasksButton.Name = "deleteTasksButton";
            deleteTasksButton.Size = new Size(76, 42);
            deleteTasksButton.TabIndex = 16;
            deleteTasksButton.Text = "Borrar Tareas";
            deleteTasksButton.UseVisualStyleBackColor = true;
            deleteTasksButton.Click += deleteTasksButton_Click;
            // 
            // showTasksButton
            // 
            showTasksButton.Font = new Font("Consolas", 8.25F);
            showTasksButton.Location = new Point(167, 287);
            showTasksButton.Name = "showTasksButton";
            showTasksButton.Size = new Size(76, 42);
            showTasksButton.TabIndex = 15;
            showTasksButton.Text = "Mostrar Tareas";
            showTasksButton.UseVisualStyleBackColor = true;
            showTasksButton.Click += showTasksButton_Click;
            // 
            // serviceStatusLabel
            // 
            serviceStatusLabel.BorderStyle = BorderStyle.FixedSingle;
            serviceStatusLabel.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            serviceStatusLabel.Location = new Point(495, 315);
            serviceStatusLabel.Name = "serviceStatusLabel";
            serviceStatusLabel.Size = new Size(221, 14);
            serviceStatusLabel.TabIndex = 14;
            serviceStatusLabel.TextAlign = ContentAlignment.MiddleLeft;
            serviceStatusLabel.Click += serviceStatusLabel_Click;
            // 
            // exitAppButton
            // 
            exitAppButton.Font = new Font("Consolas", 8.25F);
            exitAppButton.Location = new Point(804, 287);
            exitAppButton.Name = "exitAppButton";
            exitAppButton.Size = new Size(86, 42);
            exitAppButton.TabIndex = 13;
            exitAppButton.Text = "Cerrar Aplicacion";
            exitAppButton.UseVisualStyleBackColor = true;
            exitAppButton.Click += exitAppButton_Click;
            // 
            // logCountLabel
            // 
            logCountLabel.BorderStyle = BorderStyle.FixedSingle;
            logCountLabel.Location = new Point(900, 288);
            logCountLabel.Name = "logCountLabel";
            logCountLabel.Size = new Size(58, 14);
            logCountLabel.TabIndex = 7;
            logCountLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // logClearButton
            // 
            logClearButton.Font = new Font("Consolas", 8.25F);
            logClearButton.Location = new Point(722, 288);
            logClearButton.Name = "logClearButton";
            logClearButton.Size = new Size(76, 24);
            logClearButton.TabIndex = 6;
            logClearButton.Text = "Limpiar";
            logClearButton.UseVisualStyleBackColor = true;
            logClearButton.Click += logClearButton_Click;
            // 
            // startConsoleAppButton
            // 
            startConsoleAppButton.Font = new Font("Consolas", 8.25F);
            startConsoleAppButton.Location = new Point(85, 287);
            startConsoleAppButton.Name = "startConsoleAppButton";
            startConsoleAppButton.Size = new Size(76, 42);
            startConsoleAppButton.TabIndex = 0;
            startConsoleAppButton.Text = "Reiniciar Servicio";
            startConsoleAppButton.UseVisualStyleBackColor = true;
            startConsoleAppButton.Click += startConsoleAppButton_Click;
            // 
            // stopConsoleAppButton
            // 
            stopConsoleAppButton.Font = new Font("Consolas", 8.25F);
            stopConsoleAppButton.Location = new Point(3, 287);
            stopConsoleAppButton.Name = "stopConsoleAppButton";
            stopConsoleAppButton.Size = new Size(76, 42);
            stopConsoleAppButton.TabIndex = 1;
            stopConsoleAppButton.Text = "Pausar Servicio";
            stopConsoleAppButton.UseVisualStyleBackColor = true;
            stopConsoleAppButton.Click += stopConsoleAppButton_Click;
            // 
            // loadButton
            // 
            loadButton.Location = new Point(159, 12);
            loadButton.Name = "loadButton";
            loadButton.Size = new Size(90, 23);
            loadButton.TabIndex = 33;
            loadButton.Text = "Leer Datos";
            loadButton.UseVisualStyleBackColor = true;
            loadButton.Click += loadButton_Click;
            // 
            // exeOpenFileDialog
            // 
            exeOpenFileDialog.FileName = "openFileDialog1";
            // 
            // statusTimer
            // 
            statusTimer.Tick += statusTimer_Tick;
            // 
            // timeLabel
            // 
            timeLabel.BorderStyle = BorderStyle.FixedSingle;
            timeLabel.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            timeLabel.Location = new Point(917, 15);
            timeLabel.Name = "timeLabel";
            timeLabel.Size = new Size(60, 16);
            timeLabel.TabIndex = 15;
            timeLabel.Text = "00:00:00";
            timeLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // clockTimer
            // 
            clockTimer.Tick += clockTimer_Tick;
            // 
            // versionLabel
            // 
            versionLabel.BorderStyle = BorderStyle.FixedSingle;
            versionLabel.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            versionLabel.Location = new Point(739, 372);
            versionLabel.Name = "versionLabel";
            versionLabel.Size = new Size(238, 16);
            versionLabel.TabIndex = 34;
            versionLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // backendPdvTimer
            // 
            backendPdvTimer.Tick += backendPdvTimer_Tick;
            // 
            // FrmTaskManager
            // 
            AutoScaleDimensions = new SizeF(7F, 14F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(995, 392);
            Controls.Add(versionLabel);
            Controls.Add(timeLabel);
            Controls.Add(loadButton);
            Controls.Add(tabControl1);
            Font = new Font("Consolas", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "FrmTaskManager";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Administrador de Tareas";
            Load += FrmTaskManager_Load;
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pdvMinutesNumericUpDown).EndInit();
            ((System.ComponentModel.ISupportInitialize)intervalMinutesNumericUpDown).EndInit();
            ((System.ComponentModel.ISupportInitialize)tasksDataGridView).EndInit();
            serviceTabPage.ResumeLayout(false);
            ResumeLayout(false);
        }

        private TabControl tabControl1;
        private TabPage tabPage1;
        private Button dupButton;
        private Label idLabel;
        private Button clearButton;
        private GroupBox groupBox2;
        private Label executedAtLabel;
        private DateTimePicker executeAtDateTimePicker;
        private Button saveButton;
        private Button newButton;
        private Button deleteButton;
        private Button browseButton;
        private GroupBox groupBox1;
        private CheckBox skipTimeCheckbox;
        private DateTimePicker skipEndTimeDateTimePicker;
        private DateTimePicker skipStartTimeDateTimePicker;
        private Label skipEndTimeLabel;
        private Label skipStartTimeLabel;
        private Label intervalMinutesLabel;
        private NumericUpDown intervalMinutesNumericUpDown;
        private Label argumentsLabel;
        private Label pathLabel;
        private Label taskTypeLabel;
        private Label nameLabel;
        private CheckBox isEnabledCheckBox;
        private ComboBox taskTypeComboBox;
        private DataGridView tasksDataGridView;
        private TextBox argumentsTextBox;
        private TextBox nameTextBox;
        private TextBox pathTextBox;
        private TabPage serviceTabPage;
        private Button exitAppButton;
        private Label logCountLabel;
        private Button logClearButton;
        private Button startConsoleAppButton;
        private Button stopConsoleAppButton;
        private Button loadButton;
        private OpenFileDialog exeOpenFileDialog;
        private System.Windows.Forms.Timer statusTimer;
        private Label serviceStatusLabel;
        private Label timeLabel;
        private System.Windows.Forms.Timer clockTimer;
        private Button showTasksButton;
        private Button reloadTasksButton;
        private Button deleteTasksButton;
        private CheckBox useBdPdvTime;
        private NumericUpDown pdvMinutesNumericUpDown;
        private Button executeButton;
        private Button healthButton;
        private Button hangfireButton;
        private Button logsButton;
        private Button registerServiceButton;
        private Button taskMgrButton;
        private Label versionLabel;
        private System.Windows.Forms.Timer backendPdvTimer;
    }
}
