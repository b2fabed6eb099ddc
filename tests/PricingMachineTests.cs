/*
 * These tests drive the plugin through the pricing scene: the set-all control drawn while the
 * machine is open, tile generation in batches, price entry, setting every price at once, arrow
 * steps of the multiplier, the price colour bands, and the general switch that leaves the game
 * unpatched. Each one writes any config before Load, opens the machine by activating it and
 * running a frame, then checks tiles, listing prices, the sound count or the GUI record. Colours
 * are compared as RRGGBBAA hex.
 */
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PricingMachineTests : PluginTest
{
    const string SetAllTexture = "texture Rounded Outline 1024px - 2x (885, 20, 150, 30)";

    void Open()
    {
        scene.Machine.gameObject.SetActive(true);
        Engine.RunFrame();
    }

    bool Generating => Traverse.Create(scene.Machine).Field("generating").GetValue<bool>();
    int Tiles => scene.Machine.UIproductsContainer.transform.childCount;
    TextMeshProUGUI Label(GameObject tile, string path) => tile.transform.Find(path).GetComponent<TextMeshProUGUI>();
    string PriceColour(int product) => ColorUtility.ToHtmlStringRGBA(Label(scene.Tile(product), "YourPriceBCK/YourPrice").color);

    void EnterPrice(int product, string typed)
    {
        scene.Machine.SelectTile(scene.Tile(product));
        scene.Machine.EnterPrice(typed);
    }

    [Fact]
    public void OpeningShowsTheSetAllControlAndClosingHidesIt()
    {
        Load();
        Open();
        Assert.Equal(new[] { SetAllTexture, "label Set all Price: 2x (885, 20, 150, 30)",
            "texture Arrow 1 L (845, 20, 30, 30)", "texture Arrow 1 R (1045, 20, 30, 30)" }, GUI.Drawn);

        scene.Machine.gameObject.SetActive(false);
        Engine.RunFrame();
        Assert.Empty(GUI.Drawn);
    }

    [Fact]
    public void GenerationBuildsTwentyTilesAFrame()
    {
        for (int i = 0; i < 45; i++) scene.AddProduct("Product" + i, "Brand" + i, i % 3, 1f + i, 2f + i);
        Load();

        scene.Machine.gameObject.SetActive(true);
        // Activation runs OnEnable at once, so the first batch of 20 tiles exists before any
        // frame. Each frame adds up to 20 more, giving 20, 40 and then 45, and the flag clears
        // only one frame after the last batch.
        Assert.Equal(20, Tiles);
        Engine.RunFrame();
        Assert.Equal(40, Tiles);
        Engine.RunFrame();
        Assert.Equal(45, Tiles);
        Assert.True(Generating);
        Engine.RunFrame();
        Assert.False(Generating);

        var tile = scene.Tile(2);
        Assert.Equal("Product2", Label(tile, "ProductName").text);
        Assert.Equal("Brand2", Label(tile, "BrandName").text);
        Assert.Same(scene.Listing.productSprites[2], tile.transform.Find("ProductBCK/ProductImage").GetComponent<Image>().sprite);
        // Product 2 has tier 2 and base price 3, and 3 × 1.25 gives $3.75. Its stored price is 2 +
        // 2 = 4, shown as $4.00.
        Assert.Equal("$3.75", Label(tile, "MarketPriceBCK/MarketPrice").text);
        Assert.Equal("$4.00", Label(tile, "YourPriceBCK/YourPrice").text);
        // productGroups[2] is 1 and productGroups[1] is 0, so tiles 2 and 1 take the two different
        // group colours.
        Assert.Equal(scene.Listing.groupsColors[1], tile.GetComponent<Image>().color);
        Assert.Equal(scene.Listing.groupsColors[0], scene.Tile(1).GetComponent<Image>().color);
        // A price of 4 over a market of 3.75 is about 1.07 times market, which shows orange with
        // the multiplier at its default of 2.
        Assert.Equal("FF8000FF", PriceColour(2));
    }

    [Fact]
    public void EnteringAPriceUpdatesTileDisplayAndListingOnce()
    {
        scene.AddProduct("Milk", "Farmy", 1, 1.234f, 1.2f);
        Load();
        Open();

        // The first three entries change nothing and play no sound: no tile is selected yet, then
        // the text is empty, then it holds a comma.
        scene.Machine.EnterPrice("3");
        EnterPrice(0, "");
        EnterPrice(0, "3,");
        Assert.Equal(0, scene.Player.pricingSoundsPlayed);
        Assert.Equal(1.2f, scene.Listing.productPlayerPricing[0]);

        EnterPrice(0, "2.469");
        EnterPrice(0, "2.47");
        // Five entries play only one sound, and the listing, the tile and the machine's display
        // all end at 2.47.
        Assert.Equal(2.47f, scene.Listing.productPlayerPricing[0]);
        Assert.Equal("$2.47", Label(scene.Tile(0), "YourPriceBCK/YourPrice").text);
        Assert.Equal("$2.47", scene.Machine.pricingYourPrice.text);
        Assert.Equal(1, scene.Player.pricingSoundsPlayed);
        // 2.47 over a market of 1.36 (1.234 × 1.1) is about 1.8 times market, green like the 1.80
        // row of the band test.
        Assert.Equal("00FF00FF", PriceColour(0));
    }

    [Fact]
    public void SetAllPricesEveryProductAtTheMultiplier()
    {
        scene.AddProduct("Milk", "Farmy", 1, 1.234f, 1.2f);
        scene.AddProduct("Soap", "Clean", 2, 3.1f, 9f);
        Load();
        Open();

        // The click falls inside the set-all rect (885 to 1035 across, 20 to 50 down).
        Click(900, 30);
        // These are twice 1.36 and 3.88, the market prices 1.234 × 1.1 and 3.1 × 1.25 taken to the
        // cent.
        Assert.Equal(new[] { 2.72f, 7.76f }, scene.Listing.productPlayerPricing);
        Assert.Equal(2, scene.Player.pricingSoundsPlayed);
        Assert.Equal(new[] { "$2.72", "$7.76" }, new[] { 0, 1 }.Select(p => Label(scene.Tile(p), "YourPriceBCK/YourPrice").text));
        Assert.Equal(new[] { "0000FFFF", "0000FFFF" }, new[] { PriceColour(0), PriceColour(1) });
    }

    [Fact]
    public void ArrowsStepTheRoundedMultiplier()
    {
        SaveConfig("[Options]\nPrice_Multiplier = 1.96\n");
        Load();
        Open();

        // The right arrow takes 1.96 to 2.1, one step of 0.1 up from 1.96 rounded to a tenth. Each
        // left click then takes a tenth off.
        Click(1050, 30);
        Assert.Equal(2.1f, Setting<float>("PriceMultiplier"), 0.0001f);
        Assert.Contains("label Set all Price: 2.1x (885, 20, 150, 30)", GUI.Drawn);
        Click(850, 30);
        Click(850, 30);
        Assert.Equal(1.9f, Setting<float>("PriceMultiplier"), 0.0001f);
    }

    /// <summary>
    /// Every row uses a market price of 1. At multiplier 2, prices of 1.60 and 1.80 are 0.8 and 0.9
    /// of the multiplier, and they share colours with 1.20 at multiplier 1.5 and 1.60 at multiplier
    /// 1.7.
    /// </summary>
    [Theory]
    [InlineData("2", "1.00", "FF0000FF")]
    [InlineData("2", "1.20", "FF8000FF")]
    [InlineData("2", "1.60", "FFFF00FF")]
    [InlineData("2", "1.80", "00FF00FF")]
    [InlineData("2", "2.00", "0000FFFF")]
    [InlineData("2", "2.01", "FF00FFFF")]
    [InlineData("1.5", "1.20", "FFFF00FF")]
    [InlineData("1.7", "1.60", "00FF00FF")]
    public void PriceColourFollowsTheBands(string multiplier, string price, string colour)
    {
        SaveConfig($"[Options]\nPrice_Multiplier = {multiplier}\n");
        scene.AddProduct("Milk", "Farmy", 0, 1f, 0.5f);
        Load();
        Open();

        EnterPrice(0, price);
        Assert.Equal(colour, PriceColour(0));
    }

    [Fact]
    public void DisabledInConfigLeavesTheGameUnpatched()
    {
        SaveConfig("[General]\nENABLED = false\n");
        scene.AddProduct("Milk", "Farmy", 1, 1.234f, 1.2f);
        Load();
        Open();

        // Opening builds no tiles and draws no set-all control, so no generation or GUI patch is
        // in place.
        Assert.Equal(0, Tiles);
        Assert.DoesNotContain(SetAllTexture, GUI.Drawn);
    }
}
