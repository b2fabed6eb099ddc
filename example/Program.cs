// The start: plays the host's part (the loader, the engine's frame loop and the player's input) and
// runs the real plugin on the stand-ins. One action a line from standard input, a frame after each.
using System;
using System.Globalization;
using System.Linq;
using HarmonyLib;
using PriceHelper;
using TMPro;
using UnityEngine;

// PricingScene's constructor clears the engine's object and coroutine lists, so it has to run
// before any other object is made, or that object would drop out of every frame.
var scene = new PricingScene();
// AddComponent calls the plugin's Awake at once, so its config file is read here; the frame after
// it gives the plugin its first Update and OnGUI before any input.
new GameObject("BepInEx_Manager").AddComponent<BepInExPlugin>();
Engine.RunFrame();
Show();
string line;
while ((line = Console.ReadLine()) != null)
{
    // A blank line splits into one empty word, which falls to the default case and is reported as
    // an unknown command.
    string[] words = line.Trim().Split(' ');
    Event input = null;
    try
    {
        switch (words[0])
        {
            case "product":
                // Substring(8) drops "product " and leaves five fields split on ';': name, brand,
                // tier, base price, stored price, as in "product Milk;Farmy;1;1.234;1.2". A
                // shorter line or a missing field throws an exception the catch below handles.
                string[] p = line.Trim().Substring(8).Split(';');
                scene.AddProduct(p[0], p[1], int.Parse(p[2]), Number(p[3]), Number(p[4]));
                break;
            case "open":
                // Frames are run until the machine's private generating flag, read by name, turns
                // false, so every tile exists before the next command.
                scene.Machine.gameObject.SetActive(true);
                while (Traverse.Create(scene.Machine).Field("generating").GetValue<bool>()) Engine.RunFrame();
                break;
            case "close":
                scene.Machine.gameObject.SetActive(false);
                break;
            case "price":
                // A product with no tile becomes an ArgumentException, so the line is reported and
                // skipped rather than calling SelectTile with null.
                scene.Machine.SelectTile(scene.Tile(int.Parse(words[1])) ?? throw new ArgumentException("no tile for product " + words[1]));
                // With no third word an empty string is entered, so the machine's handling of
                // empty input is what runs.
                scene.Machine.EnterPrice(words.ElementAtOrDefault(2) ?? "");
                break;
            case "key":
                // Enum.Parse alone would also accept a number such as "7", so only a declared key
                // name gets through.
                if (!Enum.GetNames<KeyCode>().Contains(words[1])) throw new ArgumentException("unknown key " + words[1]);
                // The event is not used yet; the frame run after the switch hands it to Update and
                // OnGUI.
                input = new Event { type = EventType.KeyDown, keyCode = Enum.Parse<KeyCode>(words[1]) };
                break;
            case "click":
                input = new Event { type = EventType.MouseDown, mousePosition = new Vector2(Number(words[1]), Number(words[2])) };
                break;
            case "press":
                // Control numbers are the [n] shown in the GUI record, and the input is used only
                // by the next frame's drawing.
                GUI.Give(int.Parse(words[1]), true);
                break;
            case "type":
                // The words after the number are joined back with spaces, so the typed text may
                // contain spaces.
                GUI.Give(int.Parse(words[1]), string.Join(' ', words.Skip(2)));
                break;
            case "slide":
                GUI.Give(int.Parse(words[1]), Number(words[2]));
                break;
            default:
                throw new ArgumentException("unknown command");
        }
    }
    catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
    {
        // Only these parse and argument errors are caught: the line is reported, no frame runs and
        // the command is not echoed.
        Console.WriteLine($"skipped \"{line}\": {e.Message}");
        continue;
    }
    // Each accepted line runs exactly one frame after its action; "open" has already run its
    // generation frames before this one.
    Engine.RunFrame(input);
    Console.WriteLine("> " + line);
    Show();
}

// The invariant culture makes "1.5" read the same whatever the system's number format is.
static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

void Show()
{
    var container = scene.Machine.UIproductsContainer.transform;
    // The activity test is part of the loop condition, so a closed machine prints no tiles even
    // though its tiles are still children of the container.
    for (int i = 0; scene.Machine.gameObject.activeInHierarchy && i < container.childCount; i++)
    {
        var tile = container.GetChild(i);
        string Text(string path) => tile.Find(path).GetComponent<TextMeshProUGUI>().text;
        var yourPrice = tile.Find("YourPriceBCK/YourPrice").GetComponent<TextMeshProUGUI>();
        // The id comes from the tile's FSM variable, not from its position in the container.
        int id = PricingScene.ProductID(tile);
        // "stored" is the listing's own price for that product, printed next to the tile's label,
        // so a label that fails to follow the listing shows up as a mismatch.
        Console.WriteLine($"  tile {id}: {Text("ProductName")} | {Text("BrandName")} | market {Text("MarketPriceBCK/MarketPrice")}" +
            $" | your {yourPrice.text} #{ColorUtility.ToHtmlStringRGBA(yourPrice.color)} | stored {scene.Listing.productPlayerPricing[id].ToString(CultureInfo.InvariantCulture)}");
    }
    Console.WriteLine($"  pricing sounds played: {scene.Player.pricingSoundsPlayed}");
    // GUI.Drawn holds only the frame's last OnGUI pass, the repaint, so each record shows what was
    // last drawn.
    GUI.Drawn.ForEach(drawn => Console.WriteLine("  " + drawn));
}
