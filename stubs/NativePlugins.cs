// Stand-in for the Native Plugins store asset: an alert is printed and its title kept in alerts.
using System;
using System.Collections.Generic;

public static class NPBinding
{
    public static NativeUI UI = new NativeUI();
}

public class NativeUI
{
    public List<string> alerts = new List<string>();

    public void ShowAlertDialogWithSingleButton(string title, string message, string button, Action<string> onCompletion)
    {
        alerts.Add(title);
        Console.WriteLine("Alert: " + title + " - " + message + " [" + button + "]");
    }
}
