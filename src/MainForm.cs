/*
 * Runs the switcher's only window. It lays out a header with a language picker, two mode toggles,
 * a status line and a launch button, and wires clicks and the O, S, L and Enter keys to the mode
 * and launch actions. The form never stores the current mode: every refresh and hover checks
 * whether the manifest file exists in the game root. Each switch goes through a fresh
 * ModSwitchService, and a denied file access becomes an offer to relaunch elevated. Labels come
 * from a two-language lookup whose choice is saved beside the executable.
 */
using System;
using System.Globalization;
using System.IO;
using System.Drawing;
using System.Drawing.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows.Forms;

public class MainForm : Form
{
    /// <summary>
    /// Kept in a field so the private collection, and the family behind _uiFont, stays referenced
    /// for the form's lifetime.
    /// </summary>
    private PrivateFontCollection _pfc;
    /// <summary>
    /// Null when the embedded font could not be loaded, and ApplyFont then falls back to Segoe UI.
    /// Only its family and style are reused; its 12-point size never reaches a control.
    /// </summary>
    private Font _uiFont;

    /// <summary>
    /// Starting value only: LoadLang overwrites it in the constructor before any text is looked up.
    /// </summary>
    private Lang _lang = Lang.UA;

    // OS UI language detection (Windows)
    [DllImport("kernel32.dll")]
    private static extern ushort GetUserDefaultUILanguage();

    private enum Lang { UA, EN }

    // business logic
    private ModSwitchService CreateService()
    {
        // A new service is built on every switch, so each switch gets the current game root and
        // the default configuration.
        return new ModSwitchService(GameDir, SwitcherConfig.Default());
    }

    /// <summary>
    /// Sits next to the executable, not in the game root.
    /// </summary>
    private string LangFile => Path.Combine(AppContext.BaseDirectory, "switcher.lang");

    // directory paths
    // switcher is located inside a subfolder of the game root
    // game root is the parent folder of the switcher's folder
    private string GameDir => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, ".."));
    /// <summary>
    /// With the switcher in &lt;root&gt;\Switcher\, GameDir resolves "&lt;root&gt;\Switcher\.." to
    /// &lt;root&gt;, so the manifest is expected at &lt;root&gt;\switcher.manifest.json.
    /// </summary>
    private string ManifestPath => Path.Combine(GameDir, "switcher.manifest.json");

    /// <summary>
    /// The only source of the mode: if the file is present the mode is online, and if it is absent
    /// the mode is story.
    /// </summary>
    private bool IsOnlineActive() => File.Exists(ManifestPath);

    // Launch targets
    private string PlayExe => Path.Combine(GameDir, "PlayRDR2.exe");
    /// <summary>
    /// Second choice for OnLaunchClick, used only when the launcher executable is missing.
    /// </summary>
    private string Rdr2Exe => Path.Combine(GameDir, "RDR2.exe");

    /// <summary>
    /// Five rows by two columns, and every child spans both columns.
    /// </summary>
    private readonly TableLayoutPanel root = new();
    private readonly Label title = new();
    private readonly Label status = new();
    private readonly NoFocusButton btnOnline = new();
    private readonly NoFocusButton btnStory = new();
    private readonly NoFocusButton btnLaunch = new();

    /// <summary>
    /// Order matters here. The font is loaded before any ApplyFont call and the language before the
    /// first Get. ApplyLanguage runs last because it writes to every labelled control.
    /// </summary>
    public MainForm()
    {
        Text = "RDR2 Online Switcher";

        StartPosition = FormStartPosition.CenterScreen;
        MinimumSize = new Size(440, 340);

        AutoScaleMode = AutoScaleMode.Dpi;
        DoubleBuffered = true;

        TryLoadEmbeddedFont("RDRGothica.ttf");

        Theme.Apply(this);
        LoadLang();

        try 
        { 
            // A failure here is ignored, and the form keeps its default icon.
            Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath); 
        }
        catch 
        { 
        }

        // === Main layout ===
        root.Dock = DockStyle.Fill;
        root.Padding = new Padding(14);
        root.RowCount = 5;
        root.ColumnCount = 2;
        root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 56f));  // header
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 84f));  // mode buttons
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));  // status bar
        // The only percent row takes whatever height the fixed rows and padding leave. At a client
        // height of 400 it gets 400 - 28 - 264 = 108 pixels, which pushes Launch to the bottom.
        root.RowStyles.Add(new RowStyle(SizeType.Percent,  100f)); // gap
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 84f));  // Launch

        // ---- Header  ----
        var header = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Panel };

        title.Text = Get("ui_title");
        title.TextAlign = ContentAlignment.MiddleCenter;
        title.Dock = DockStyle.Fill;
        title.ForeColor = Theme.Text;
        ApplyFont(title, 13f);
        header.Controls.Add(title);

        Ui.MakeRounded(header, 10);

        // Language switch (EN/UA) 
        var langBox = new ComboBox 
        { 
            DropDownStyle = ComboBoxStyle.DropDownList, Width = 70, FlatStyle = FlatStyle.Flat, 
            BackColor = Theme.Panel, ForeColor = Theme.Text, Anchor = AnchorStyles.Top | AnchorStyles.Left
        };

        langBox.Items.AddRange(new object[] { "EN", "UA" });
        // Set before the SelectedIndexChanged handler is attached, so restoring the saved choice
        // does not rewrite the file. Index 0 is EN and 1 is UA, matching the Items order; the
        // mappings here and in the handler depend on that order.
        langBox.SelectedIndex = (_lang == Lang.EN) ? 0 : 1;

        header.Controls.Add(langBox);
        langBox.BringToFront();
        langBox.Location = new Point(10, 8);
        // Re-pins the picker to the header's top-left corner after each resize, because it is
        // placed at a fixed spot inside a docked panel.
        header.Resize += (_, __) => langBox.Location = new Point(10, 8);

        langBox.SelectedIndexChanged += (_, __) =>
        {
            _lang = (langBox.SelectedIndex == 0) ? Lang.EN : Lang.UA;

            // Saved before the texts are refreshed. A failed write is swallowed, so the choice
            // then lasts only for this session.
            SaveLang(_lang);

            ApplyLanguage();
        };
        
        // === 2) MODE BUTTONS ROW ===
        var modeRow = new TableLayoutPanel 
        { 
            Dock = DockStyle.Fill, ColumnCount = 2, BackColor = Theme.PanelAlt
        };
        modeRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        modeRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));

        Ui.MakeRounded(modeRow, 12);

        // Texts set here are set again by ApplyLanguage at the end of the constructor, which also
        // applies the mode highlight.
        ConfigureButton(btnOnline, Get("ui_online"), OnOnlineClick);
        ConfigureButton(btnStory, Get("ui_story"), OnStoryClick);

        modeRow.Controls.Add(btnOnline, 0, 0);
        modeRow.Controls.Add(btnStory, 1, 0);

        // === 3) STATUS BAR ROW ===
        var statusBar = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = Theme.PanelAlt,
            Padding = new Padding(10, 0, 10, 0)
        };

        // Long status text is cut with an ellipsis instead of wrapping in the fixed 40-pixel row.
        status.AutoEllipsis = true;
        status.Dock = DockStyle.Fill;
        status.TextAlign = ContentAlignment.MiddleLeft;
        status.ForeColor = Theme.Muted;
        ApplyFont(status, 10f);
        statusBar.Controls.Add(status);

        Ui.MakeRounded(statusBar, 10);

        // === 4) LAUNCH GAME ROW ===
        ConfigureLaunchButton(btnLaunch, Get("ui_launch"), OnLaunchClick);
        Ui.MakeRounded(btnLaunch, 14);

        // === ROOT ADD (layout rows) ===
        root.Controls.Add(header, 0, 0);
        root.SetColumnSpan(header, 2);

        root.Controls.Add(modeRow, 0, 1);
        root.SetColumnSpan(modeRow, 2);

        root.Controls.Add(statusBar, 0, 2);
        root.SetColumnSpan(statusBar, 2);

        // Row 3 stays empty and serves as the flexible gap.
        root.Controls.Add(btnLaunch, 0, 4);
        root.SetColumnSpan(btnLaunch, 2);

        Controls.Add(root);

        ApplyLanguage();

        // Lets the form see keys before the focused control does.
        KeyPreview = true;
        KeyDown += (s, e) =>
        {
            // The three checks are independent, but a key matches at most one. Each handler's own
            // mode guard makes O while online, or S while in story, do nothing.
            if (e.KeyCode == Keys.O) 
                OnOnlineClick(s, e);
            
            if (e.KeyCode == Keys.S) 
                OnStoryClick(s, e);
            
            if (e.KeyCode == Keys.L || e.KeyCode == Keys.Enter) 
                OnLaunchClick(s, e);
        };
    }

    /// <summary>
    /// Public entry points that run the same switch as the buttons, including the elevation prompt
    /// and the result message.
    /// </summary>
    public void InvokeActionOnline() => OnOnlineClick(this, EventArgs.Empty);
    public void InvokeActionStory() => OnStoryClick(this, EventArgs.Empty);

    // grabs field from dictionary.
    private string Get(string key)
    {
        // Dictionary EN
        if (_lang == Lang.EN)
        {
            switch (key)
            {
                case "ui_title": return "CHOOSE GAME MODE";
                case "ui_online": return "ONLINE";
                case "ui_story": return "STORY";
                case "ui_launch": return "LAUNCH GAME";

                case "ui_status_prefix": return "Mode:";
                case "ui_status_online": return "ONLINE";
                case "ui_status_story": return "STORY";
                case "ui_status_unknown": return "Unknown";

                case "msg_online_done_title": return "ONLINE mode – Mods disabled.";
                case "msg_story_done_title": return "STORY mode – Mods restored.";
                case "msg_done_caption": return "Done";

                case "ask_admin_online": return "Administrator privileges are required to switch to ONLINE. Relaunch as admin?";
                case "ask_admin_story": return "Administrator privileges are required to switch to STORY. Relaunch as admin?";
                case "ask_admin_caption": return "Elevation required";

                case "err_switch_online": return "Failed to switch to ONLINE:";
                case "err_switch_story": return "Failed to switch to STORY:";
                case "err_launch_notfound": return "Launch file not found (PlayRDR2.exe or RDR2.exe)";
                case "err_caption": return "Error";

                default: return key;
            }
        }

        // Dictionary UA
        switch (key)
        {
            case "ui_title": return "ОБЕРІТЬ РЕЖИМ ГРИ";
            case "ui_online": return "ONLINE";
            case "ui_story": return "СЮЖЕТ";
            case "ui_launch": return "ЗАПУСТИТИ ГРУ";

            case "ui_status_prefix": return "Режим:";
            case "ui_status_online": return "ONLINE";
            case "ui_status_story": return "СЮЖЕТ";
            case "ui_status_unknown": return "Не визначено";

            case "msg_online_done_title": return "Режим: ONLINE – моди вимкнено.";
            case "msg_story_done_title": return "Режим: СЮЖЕТ – моди повернено.";
            case "msg_done_caption": return "Готово";

            case "ask_admin_online": return "Потрібні підвищені права, щоб перемкнути в ONLINE. Запустити зі статусом адміністратора?";
            case "ask_admin_story": return "Потрібні підвищені права, щоб перемкнути у СЮЖЕТ. Запустити зі статусом адміністратора?";
            case "ask_admin_caption": return "Потрібне підвищення прав";

            case "err_switch_online": return "Не вдалося перемкнути в ONLINE:";
            case "err_switch_story": return "Не вдалося перемкнути у СЮЖЕТ:";
            case "err_launch_notfound": return "Не знайдено файл запуску гри (PlayRDR2.exe або RDR2.exe)";
            case "err_caption": return "Помилка";

            default: return key;
        }
    }

    // OS lang detection, runs when no saved language exists
    private Lang DetectOsLang()
    {
        // Tries three sources in order, and the first whose two-letter code is uk or en wins. A
        // de-DE current culture falls through to the installed culture; if all three are something
        // else, such as fr, the result is English.
        try
        {
            // 1) Current UI culture
            var two = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();

            if (two == "uk") return Lang.UA;
            if (two == "en") return Lang.EN;

            // 2) Installed UI culture (less volatile)
            var two2 = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName.ToLowerInvariant();

            if (two2 == "uk") return Lang.UA;
            if (two2 == "en") return Lang.EN;

            // 3) Windows user default UI language (hard fallback)
            var langId = GetUserDefaultUILanguage(); // e.g. 0x0422 Uk-UA, 0x0409 En-US
            // The CultureInfo constructor throws for an id it does not know, and the catch below
            // turns that into English.
            var two3 = new CultureInfo(langId).TwoLetterISOLanguageName.ToLowerInvariant();

            if (two3 == "uk") return Lang.UA;
            if (two3 == "en") return Lang.EN;
        }
        catch { /* ignore, fallback below */ }

        return Lang.EN;
    }

    /// <summary>
    /// Rewrites every fixed label, then UpdateVisualState rebuilds the status text so it changes
    /// language too.
    /// </summary>
    private void ApplyLanguage()
    {
        title.Text = Get("ui_title");
        btnOnline.Text = Get("ui_online");
        btnStory.Text = Get("ui_story");
        btnLaunch.Text = Get("ui_launch");
        UpdateVisualState();
    }

    private void LoadLang()
    {
        try
        {
            if (File.Exists(LangFile))
            {
                // Trimmed and upper-cased, so "en" followed by a newline still reads as English.
                // Any other content selects UA.
                var raw = File.ReadAllText(LangFile).Trim().ToUpperInvariant();
                _lang = (raw == "EN") ? Lang.EN : Lang.UA;
                return;
            }

            // first run: detect from OS
            _lang = DetectOsLang();
        }
        catch
        {
            // A read or detection failure falls back to English, not to the field's UA starting
            // value.
            _lang = Lang.EN;
        }
    }

    private void SaveLang(Lang l)
    {
        // Overwrites the whole file with exactly "EN" or "UA", the two values LoadLang tells
        // apart.
        try { File.WriteAllText(LangFile, l == Lang.EN ? "EN" : "UA"); }
        catch { }
    }

    // Helpers font+style (helping methods)
    private void ConfigureButton(Button b, string text, EventHandler onClick)
    {
        b.Text = text;
        b.Dock = DockStyle.Fill;
        b.Margin = new Padding(10);
        b.FlatStyle = FlatStyle.Flat;
        b.FlatAppearance.BorderSize = 0;
        b.FlatAppearance.MouseOverBackColor = Theme.PanelAlt;
        b.FlatAppearance.MouseDownBackColor = Theme.PanelAlt;
        b.BackColor = Theme.Panel;
        b.ForeColor = Theme.Muted;
        b.Height = 64;
        ApplyFont(b, 14f);
        b.Click += onClick;
        // Hover highlights only the inactive toggle; the active one keeps its accent colours.
        b.MouseEnter += (_, __) => { if (!IsButtonActive(b)) { b.BackColor = Theme.PanelAlt; b.ForeColor = Theme.Text; } };
        // Restores colours from the live mode, so leaving the button after a switch shows the new
        // highlight.
        b.MouseLeave += (_, __) => { StyleToggle(b, IsButtonActive(b)); };
        // Dropping focus as soon as a button gets it keeps key presses going to the form's KeyDown
        // handler instead of to a focused button.
        b.GotFocus += (_, __) => { ActiveControl = null!; };
        Ui.MakeRounded(b, 12);
    }

    private void ConfigureLaunchButton(Button b, string text, EventHandler onClick)
    {
        b.Text = text;
        b.Dock = DockStyle.Fill;
        b.Margin = new Padding(0, 10, 0, 0);
        b.FlatStyle = FlatStyle.Flat;
        b.FlatAppearance.BorderSize = 0;
        // Launch has no on/off state, so hover and press keep the accent colour it starts with.
        b.FlatAppearance.MouseOverBackColor = Theme.Accent;
        b.FlatAppearance.MouseDownBackColor = Theme.Accent;
        b.BackColor = Theme.Accent;                 // default as ACTIVE
        b.ForeColor = System.Drawing.Color.White;
        b.Height = 84;
        ApplyFont(b, 16f);
        b.Click += onClick;
        b.GotFocus += (_, __) => { ActiveControl = null!; };

    }

    private void ApplyFont(Control c, float size)
    {
        // Each control gets its own Font at the requested size, taken from the embedded family
        // when it loaded.
        if (_uiFont != null) c.Font = new Font(_uiFont.FontFamily, size, _uiFont.Style);
        else c.Font = new Font("Segoe UI", size, FontStyle.Regular);
    }

    private void TryLoadEmbeddedFont(string resourceFileName)
    {
        try
        {
            var asm = Assembly.GetExecutingAssembly();
            // Manifest resource names carry a namespace and folder prefix, so the name is matched
            // by its ending, ignoring case. The first match wins, and no match leaves the fallback
            // font.
            var resName = Array.Find(asm.GetManifestResourceNames(),
                n => n.EndsWith("." + resourceFileName, StringComparison.OrdinalIgnoreCase));

            if (resName == null) return;

            using var stream = asm.GetManifestResourceStream(resName)!;

            using var ms = new MemoryStream();
            stream.CopyTo(ms);

            var fontData = ms.ToArray();

            // AddMemoryFont takes a pointer to unmanaged memory plus a length, so the bytes are
            // copied there first. The collection reads them until the form is disposed, and a
            // second Dispose frees nothing.
            IntPtr buf = Marshal.AllocCoTaskMem(fontData.Length);
            Marshal.Copy(fontData, 0, buf, fontData.Length);

            _pfc = new PrivateFontCollection();
            _pfc.AddMemoryFont(buf, fontData.Length);

            // Families[0] is the single family just added. Any exception in this method leaves
            // _uiFont null.
            _uiFont = new Font(_pfc.Families[0], 12f, FontStyle.Regular);

            Disposed += (_, __) => { Marshal.FreeCoTaskMem(buf); buf = IntPtr.Zero; };
        }
        catch { }
    }

    // UI State
    private void UpdateVisualState()
    {
        // Theme is reapplied on every refresh, before the toggles get their mode colours.
        Theme.Apply(this);

        bool online = IsOnlineActive();
        // Story is the negation of online, so exactly one toggle is highlighted.
        bool story = !online;

        StyleToggle(btnOnline, online);
        StyleToggle(btnStory, story);

        string activeText = online ? Get("ui_status_online")
                          : story ? Get("ui_status_story")
                                  : Get("ui_status_unknown");

        // Produces, for example, "Mode: ONLINE" in English or "Режим: СЮЖЕТ" in Ukrainian.
        status.Text = $"{Get("ui_status_prefix")} {activeText}";
    }

    private bool IsButtonActive(Button b)
    {
        bool online = IsOnlineActive();
        // Any button other than the two toggles counts as inactive.
        return (b == btnOnline) ? online : (b == btnStory) ? !online : false;
    }

    private void StyleToggle(Button b, bool active)
    {
        if (active)
        {
            b.BackColor = Theme.Accent;
            b.ForeColor = System.Drawing.Color.White;
        }
        else
        {
            b.BackColor = Theme.Panel;
            b.ForeColor = Theme.Muted;
        }

        // The border colour follows the background so the flat border blends in.
        if (b.FlatAppearance != null)
            b.FlatAppearance.BorderColor = b.BackColor;
    }

    // Actions
    private void OnOnlineClick(object? sender, EventArgs e)
    {
        // If already online there is nothing to do, so clicks and the O key are ignored in that
        // state.
        if (IsOnlineActive()) return;

        try
        {
            var service = CreateService();
            service.GoOnline();
            // Refreshes the highlight and status from the manifest as it stands after the switch.
            UpdateVisualState();
            MessageBox.Show(Get("msg_online_done_title"), Get("msg_done_caption"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Clears focus again after the dialog closes.
            ActiveControl = null!;
        }
        catch (UnauthorizedAccessException)
        {
            // Caught before the general handler because UnauthorizedAccessException is also an
            // Exception. Declining leaves the mode unchanged.
            var r = MessageBox.Show(
                Get("ask_admin_online"),
                Get("ask_admin_caption"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (r == DialogResult.Yes)
                Elevation.RelaunchAsAdmin("--do=online");
        }
        catch (Exception ex)
        {
            // Any other failure is reported with the exception text after the localized prefix.
            MessageBox.Show(Get("err_switch_online") + " " + ex.Message, Get("err_caption"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void OnStoryClick(object? sender, EventArgs e)
    {
        // Mirrors OnOnlineClick: runs only while the manifest exists.
        if (!IsOnlineActive()) return;

        try
        {
            var service = CreateService();
            service.GoStory();
            UpdateVisualState();
            MessageBox.Show(Get("msg_story_done_title"), Get("msg_done_caption"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
            ActiveControl = null!;
        }
        catch (UnauthorizedAccessException)
        {
            var r = MessageBox.Show(
                Get("ask_admin_story"),
                Get("ask_admin_caption"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            // Passes --do=story as the relaunch argument, naming the requested mode.
            if (r == DialogResult.Yes)
                Elevation.RelaunchAsAdmin("--do=story");
        }
        catch (Exception ex)
        {
            MessageBox.Show(Get("err_switch_story") + " " + ex.Message, Get("err_caption"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void OnLaunchClick(object? sender, EventArgs e)
    {
        try
        {
            // Prefers the launcher executable in the game root and falls back to the game
            // executable; null when neither exists.
            string exePath = File.Exists(PlayExe) ? PlayExe :
                             File.Exists(Rdr2Exe) ? Rdr2Exe : null;

            if (exePath == null)
            {
                MessageBox.Show(Get("err_launch_notfound"), Get("err_caption"),
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Started through the shell with the game root as working directory.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = exePath,
                UseShellExecute = true,
                WorkingDirectory = GameDir
            });

            // The switcher closes only after Start returns without throwing. On failure the error
            // is shown and the window stays open.
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Get("err_caption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
