/*
 * Tests the plugin's settings: defaults written to the config file, values kept across loads, the
 * options window toggled by a key, threshold sliders, hex colour fields and key rebinding. Most
 * tests call Load, open the window with F1, feed control values through Give, then read back
 * Setting values, the drawn GUI items or the config file.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SettingsTests : PluginTest
{
    [Fact]
    public void LoadWritesEverySettingWithItsDefault()
    {
        Load();

        string cfg = File.ReadAllText(ConfigPath);
        // Colours are written as eight hex digits, so red appears as FF0000FF.
        foreach (string line in new[] { "ENABLED = True", "ColorOptionsKey = F1", "ThresholdOrange = 1.5", "ThresholdYellow = 1.7",
            "Price_Multiplier = 2", "RedColor = FF0000FF", "OrangeColor = FF8000FF", "YellowColor = FFFF00FF", "GreenColor = 00FF00FF",
            "BlueColor = 0000FFFF", "MagentaColor = FF00FFFF" })
            Assert.Contains(line, cfg);
    }

    [Fact]
    public void SavedValuesAreWhatTheNextLoadReads()
    {
        SaveConfig("[Options]\nPrice_Multiplier = 1.5\n");
        Load();
        Assert.Equal(1.5f, Setting<float>("PriceMultiplier"));

        // F1 opens the window so the first slider, the orange threshold, can be set. Loading again
        // after a new PricingScene must return both the value read from the file and the value set
        // by the slider.
        Key(KeyCode.F1);
        Give((Control("slider"), 1.2f));
        new PricingScene();
        Load();

        Assert.Equal(1.5f, Setting<float>("PriceMultiplier"));
        Assert.Equal(1.2f, Setting<float>("ThresholdOrange"));
    }

    [Fact]
    public void OptionsKeyTogglesTheWindowOnKeyDownOnly()
    {
        Load();
        Assert.DoesNotContain(GUI.Drawn, d => d.StartsWith("window"));

        Key(KeyCode.F1);
        Assert.Contains("window Color Settings (20, 20, 300, 500)", GUI.Drawn);
        // A frame with no key press leaves the window open, so only a fresh key press toggles it.
        Engine.RunFrame();
        Assert.Contains("window Color Settings (20, 20, 300, 500)", GUI.Drawn);

        Key(KeyCode.F1);
        Assert.DoesNotContain(GUI.Drawn, d => d.StartsWith("window"));
    }

    [Fact]
    public void SlidersSetThresholdsAtOnceAndResetsGiveDefaults()
    {
        Load();
        Key(KeyCode.F1);

        // 1.83 is read back as 1.8 and 1.26 as 1.3, so slider values are rounded to one decimal
        // and saved to the file at once.
        Give((Control("slider"), 1.83f), (Control("slider", 1), 1.26f));
        Assert.Equal(1.8f, Setting<float>("ThresholdOrange"));
        Assert.Equal(1.3f, Setting<float>("ThresholdYellow"));
        Assert.Contains("ThresholdOrange = 1.8", File.ReadAllText(ConfigPath));

        Give((Control("button Reset (Default: 1.5)"), true), (Control("button Reset (Default: 1.7)"), true));
        Assert.Equal(1.5f, Setting<float>("ThresholdOrange"));
        Assert.Equal(1.7f, Setting<float>("ThresholdYellow"));
    }

    [Fact]
    public void HexFieldsApplyColoursAndResetsGiveDefaults()
    {
        Load();
        Key(KeyCode.F1);
        int red = Control("field FF0000"), orange = Control("field FFA500");

        // The control one past a field applies its text, and the one two past resets it. The
        // five-digit orange entry ends as (1, 0.5, 0), shown as FF7F00.
        Give((red, "00ff00"), (red + 1, true), (orange, "#12345"), (orange + 1, true));
        Assert.Equal(new Color(0f, 1f, 0f), Setting<Color>("ColorRed"));
        Assert.Equal(new Color(1f, 0.5f, 0f), Setting<Color>("ColorOrange"));
        Assert.Equal("field FF7F00", GUI.Controls[orange]);

        Give((red + 2, true), (Control("button Reset (Default GREEN"), true));
        Assert.Equal(Color.red, Setting<Color>("ColorRed"));
        Assert.Equal("field FF0000", GUI.Controls[red]);
        Assert.Equal(Color.green, Setting<Color>("ColorGreen"));
    }

    [Fact]
    public void ChangeKeyTakesTheNextKeyAndEscapeCancels()
    {
        Load();
        Key(KeyCode.F1);

        Give((Control("button Change Key"), true));
        Key(KeyCode.F2);
        Assert.Equal(KeyCode.F2, Setting<KeyCode>("ColorOptionsKey"));
        // The second F2 closes the window under the new binding, and the third reopens it for the
        // cancel check.
        Key(KeyCode.F2);
        Assert.DoesNotContain(GUI.Drawn, d => d.StartsWith("window"));
        Key(KeyCode.F2);

        Give((Control("button Change Key"), true));
        // Escape leaves the binding at F2 and removes the prompt.
        Key(KeyCode.Escape);
        Assert.Equal(KeyCode.F2, Setting<KeyCode>("ColorOptionsKey"));
        Assert.DoesNotContain("label Press any key to assign... (Press Escape to cancel)", GUI.Drawn);
    }
}
