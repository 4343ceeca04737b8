/*
 * Drives MainForm as Program creates it. The form takes its game root from the test assembly's
 * folder, so these tests share that folder, run in this one class, and remove what they write.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// These tests share the game root and the language file, so Dispose removes both the manifest and
/// the launcher files that any of them may write.
/// </summary>
public class MainFormTests : IDisposable
{
    /// <summary>
    /// The game root is the folder one level above the test assembly's folder. It is resolved to a
    /// full path so that it can be compared exactly with the `pwd` output in the launcher test.
    /// </summary>
    private static readonly string GameDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, ".."));
    private static readonly string LangFile = Path.Combine(AppContext.BaseDirectory, "switcher.lang");
    private static readonly string Manifest = Path.Combine(GameDir, "switcher.manifest.json");
    private static readonly string Launcher = Path.Combine(GameDir, "PlayRDR2.exe");
    private static readonly string LaunchLog = Path.Combine(GameDir, "launched.txt");

    public void Dispose()
    {
        // File.Delete does not throw for a missing file, so a test that wrote only some of these
        // files still cleans up.
        foreach (var f in new[] { LangFile, Manifest, Launcher, LaunchLog })
            File.Delete(f);
    }

    private static MainForm ShowForm(string lang)
    {
        // The language is saved before the form is built, so it is already on disk when the form
        // starts.
        File.WriteAllText(LangFile, lang);
        var form = new MainForm();
        form.Show();
        return form;
    }

    /// <summary>
    /// Yields the control itself, then every descendant depth-first, so nested labels are found
    /// too.
    /// </summary>
    private static IEnumerable<Control> All(Control c) =>
        new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));

    private static List<string> Texts(Control c) => All(c).Select(x => x.Text).ToList();

    [Fact]
    public void StatusShowsModeFromManifestInSavedLanguage()
    {
        // No manifest exists here, because Dispose removed it after earlier tests, so the mode
        // reads STORY.
        using (var form = ShowForm("EN"))
            Assert.Contains("Mode: STORY", Texts(form));

        // A manifest holding an empty list is enough to mean ONLINE; its contents do not matter.
        File.WriteAllText(Manifest, "[]");
        using (var form = ShowForm("UA"))
            Assert.Contains("Режим: ONLINE", Texts(form));
    }

    [Fact]
    public void PickingUaRewritesLabelsAndSavesIt()
    {
        using var form = ShowForm("EN");
        var picker = All(form).OfType<ComboBox>().Single();

        // Index 1 is expected to be UA. The test checks both the relabelled text and the saved
        // file.
        picker.SelectedIndex = 1;

        Assert.Contains("ОБЕРІТЬ РЕЖИМ ГРИ", Texts(form));
        Assert.Contains("Режим: СЮЖЕТ", Texts(form));
        Assert.Equal("UA", File.ReadAllText(LangFile));
    }

    [Fact]
    public void LKeyRunsLauncherInGameRootAndCloses()
    {
        // The launcher is a shell script under the .exe name. It writes its working directory to
        // launched.txt, which shows where it was started.
        File.WriteAllText(Launcher, "#!/bin/sh\npwd > launched.txt\n");
        Process.Start("chmod", "+x " + Launcher).WaitForExit();
        var form = ShowForm("EN");

        // OnKeyDown is protected, so it is invoked through reflection on Control.
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(form, new object[] { new KeyEventArgs(Keys.L) });

        // Polls for up to 50 × 100 ms, about five seconds, while the launched process writes its
        // log.
        for (int i = 0; i < 50 && !File.Exists(LaunchLog); i++) Thread.Sleep(100);
        Assert.Equal(GameDir, File.ReadAllText(LaunchLog).Trim());
        Assert.True(form.IsDisposed);
    }
}
