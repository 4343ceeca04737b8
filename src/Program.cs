/*
 * Starts the switcher's window. An elevated relaunch passes --do=online or --do=story, and that
 * switch runs once the window is shown, with the same prompts and messages as the buttons.
 */
using System;
using System.Windows.Forms;

internal static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        ApplicationConfiguration.Initialize();

        var form = new MainForm();

        if (Array.IndexOf(args, "--do=online") >= 0)
            form.Shown += (_, __) => form.InvokeActionOnline();
        else if (Array.IndexOf(args, "--do=story") >= 0)
            form.Shown += (_, __) => form.InvokeActionStory();

        Application.Run(form);
    }
}
