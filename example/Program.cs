/*
 * Starts ExampleApplication with MainActivity on Device, then prints the top activity's type, its
 * view model type, its title, the view tree of its AttachedLinker and each toolbar menu item,
 * every view and item followed by the frame FrameBinder reports bound to it.
 */
using System;
using Android.Host;
using Android.Views;
using SolmeTix;
using SolmeTix.Extended.Android;

namespace ExampleApp;

/// <summary>
/// Plays the host's part: the stand-in device creates the application and launches its main
/// activity; then the screen is printed.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Device.Start(new ExampleApplication(), typeof(MainActivity));

        var activity = (BindableActivity)Device.TopActivity;
        Console.WriteLine($"Activity: {activity.GetType().Name} ({activity.ViewModel.GetType().Name})");
        Console.WriteLine($"Title: {activity.Title}");
        Console.WriteLine("Views:");
        PrintTree(activity.AttachedLinker.View, "  ");
        Console.WriteLine("Menu:");
        var menu = activity.ToolBar.Menu;
        for (var i = 0; i < menu.Size(); i++)
        {
            var item = menu.GetItem(i);
            Console.WriteLine($"  {item.TitleFormatted} #{item.ItemId} -> {Describe(FrameBinder.GetBindedFrame(item))}");
        }
    }

    private static void PrintTree(View view, string indent)
    {
        Console.WriteLine($"{indent}{view.GetType().Name} #{view.Id} -> {Describe(FrameBinder.GetBindedFrame(view))}");
        if (view is ViewGroup group)
        {
            group.ForAllChildren(child => PrintTree(child, indent + "  "), recursive: false);
        }
    }

    /// <summary>
    /// A TextFrame prints as its text in quotes, through its ToString override.
    /// </summary>
    private static string Describe(object frame) => frame == null ? "(not bound)" : $"{frame.GetType().Name} {frame}";
}
