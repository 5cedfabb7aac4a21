using System.Collections.Generic;
using Android.App;
using SolmeTix.Extended.Android;
using SolmeTix.Extended.Core;

namespace ExampleApp;

/// <summary>
/// The app: its view model is a plain ApplicationVM and the library's module does the wiring.
/// </summary>
public class ExampleApplication : BindableApplication<ApplicationVM>
{
    protected override IEnumerable<Module> CreateModules() => [new SolmeTixExtendedAndroidModule()];
}

/// <summary>
/// The launcher activity, bound to MainPageVM; it inflates page_main and its menu.
/// </summary>
[Activity]
public class MainActivity : BindableActivity<MainPageVM>
{
}

public class TextFrame : Frame
{
    private string _text;

    public string Text
    {
        get => _text;
        set
        {
            _text = value;
            FirePropertyChanged(nameof(Text));
        }
    }

    public override string ToString() => $"\"{Text}\"";
}

public class MainPageVM : ExtendedPageVM
{
    public TextFrame Greeting { get; } = new TextFrame { Text = "Hello from the main page" };
    public TextFrame OpenDetails { get; } = new TextFrame { Text = "Details" };

    public MainPageVM()
    {
        Title.Text = "Main";
    }
}

/// <summary>
/// Shows the message it receives as the argument "Message".
/// </summary>
public class DetailsPageVM : ExtendedPageVM
{
    public TextFrame Message { get; } = new TextFrame();

    public DetailsPageVM()
    {
        Title.Text = "Details";
    }

    public override void PassArguments(IPageVMBundle args)
    {
        base.PassArguments(args);
        Message.Text = args.GetString("Message", Message.Text);
    }
}
