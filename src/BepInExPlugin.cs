/*
 * Colours each product's player-price label in a pricing machine by how far it sits above the
 * market price, and adds two on-screen tools. One sets every available product to market price
 * times a multiplier. The other is a settings window for thresholds, colours and the toggle key.
 * Harmony patches do the game-side work. The Generation postfix builds the product rows itself,
 * records each price label with its rounded market price in priceLabels, and colours it. The
 * NumberAccept prefix takes over price entry and recolours the edited label. The OnEnable and
 * OnDisable postfixes show or hide the set-all control and store the listing it acts on. The patch
 * classes reach plugin state through the static Instance, which Awake sets before PatchAll runs.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using StarterAssets;
using System.Reflection;
using TMPro;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

namespace PriceHelper
{
    [BepInPlugin("welbevan.PriceHelper", "PriceHelper", "1.0.0")]
    public class BepInExPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake before patching, so the nested patch classes can reach this plugin's
        /// private instance fields through it.
        /// </summary>
        private static BepInExPlugin Instance;
        /// <summary>
        /// Bound in Awake to BepInEx config entries; writes to Value from the GUI are read again on
        /// the next colouring or price change.
        /// </summary>
        static BepInEx.Configuration.ConfigEntry<bool> modEnabled;
        static BepInEx.Configuration.ConfigEntry<KeyCode> ColorOptionsKey;
        static BepInEx.Configuration.ConfigEntry<float> ThresholdOrange;
        static BepInEx.Configuration.ConfigEntry<float> ThresholdYellow;
        static BepInEx.Configuration.ConfigEntry<float> PriceMultiplier;
        static BepInEx.Configuration.ConfigEntry<Color> ColorRed;
        static BepInEx.Configuration.ConfigEntry<Color> ColorOrange;
        static BepInEx.Configuration.ConfigEntry<Color> ColorYellow;
        static BepInEx.Configuration.ConfigEntry<Color> ColorGreen;
        static BepInEx.Configuration.ConfigEntry<Color> ColorBlue;
        static BepInEx.Configuration.ConfigEntry<Color> ColorMagenta;
        
        /// <summary>
        /// Edit buffers for the hex text fields in the settings window. They are not filled from
        /// the saved colour entries, so they show these strings at startup whatever colours are
        /// stored.
        /// </summary>
        string hexColorRed = "FF0000";
        string hexColorOrange = "FFA500";
        string hexColorYellow = "FFFF00";
        string hexColorGreen = "008000";
        string hexColorBlue = "0000FF";
        string hexColorMagenta = "FF00FF";

        /// <summary>
        /// Filled by name in the OnEnable postfix. OnGUI draws them only after that postfix has
        /// also set showSetAllPriceGUI.
        /// </summary>
        private Texture2D buttonImage; 
        private Texture2D buttonArrowLImage; 
        private Texture2D buttonArrowRImage;

        /// <summary>
        /// Toggled by the options key in Update; controls whether OnGUI shows the settings window.
        /// </summary>
        private bool showGUI = false;
        private Rect windowRect = new Rect(20, 20, 300, 500);
        /// <summary>
        /// True while the settings window waits for the next key press to become the new options
        /// key.
        /// </summary>
        private bool isChangingKey = false;
        /// <summary>
        /// Adds the leading "#" that TryParseHtmlString needs; "FF0000" becomes "#FF0000", and
        /// "#FF0000" is returned unchanged.
        /// </summary>
        static string WithHash(string hex) => hex.StartsWith("#") ? hex : "#" + hex;
        /// <summary>
        /// Raised by the OnEnable patch and lowered by the OnDisable patch, so the set-all control
        /// appears only while a pricing machine is enabled.
        /// </summary>
        private bool showSetAllPriceGUI = false;

        /// <summary>
        /// Last listing seen by the OnEnable patch. OnDisable does not clear it.
        /// </summary>
        private ProductListing product_list = null;
        /// <summary>
        /// Maps each generated price label to its market price rounded to cents, so ChangeAllPrices
        /// can rewrite and recolour labels without looking the product up again. Dictionary.Add
        /// throws on a key already present. Each label comes from a fresh Instantiate, so new rows
        /// add new keys.
        /// </summary>
        private Dictionary<TextMeshProUGUI, float> priceLabels = new Dictionary<TextMeshProUGUI, float>();

        private void Awake()
        {
            Instance = this;
            // Read only here. Patches are applied or skipped once at startup, so changing it needs
            // a restart, as its description says.
            modEnabled = Config.Bind("General", "ENABLED", true, "Enable this mod.\nYou have to restart the game!");
            ColorOptionsKey = Config.Bind("Options", "ColorOptionsKey", KeyCode.F1, "The key to open/close the Options Menu");
            ThresholdOrange = Config.Bind("Options", "ThresholdOrange", 1.5f, "Percentage for greater than market price but less than the orange range");
            ThresholdYellow = Config.Bind("Options", "ThresholdYellow", 1.7f, "Percentage for greater than the orange range but less than the yellow range");
            PriceMultiplier = Config.Bind("Options", "Price_Multiplier", 2f, "Multiplier for all Prices");

            ColorRed = Config.Bind("Colors", "RedColor", Color.red, "Color for prices less than or equal to the market price");
            ColorOrange = Config.Bind("Colors", "OrangeColor", new Color(1f, 0.5f, 0f), "Color for prices between market and orange threshold");
            ColorYellow = Config.Bind("Colors", "YellowColor", Color.yellow, "Color for prices between orange and yellow threshold");
            ColorGreen = Config.Bind("Colors", "GreenColor", Color.green, "Color for prices between yellow threshold and double market price");
            ColorBlue = Config.Bind("Colors", "BlueColor", Color.blue, "Color for prices exactly double the market price");
            ColorMagenta = Config.Bind("Colors", "MagentaColor", Color.magenta, "Color for prices greater than double the market price");
            if (modEnabled.Value)
            {
                // PatchAll applies every [HarmonyPatch] class in this assembly, which here means
                // the four nested pricing-machine patches.
                new Harmony("welbevan.PriceHelper").PatchAll(Assembly.GetExecutingAssembly());
            }
        }
        private void Update()
        {
            // The key is read every frame, so a key rebound in the settings window takes effect at
            // once.
            if (Input.GetKeyDown(ColorOptionsKey.Value))
            {
                showGUI = !showGUI;
            }
        }

        /// <summary>
        /// Sends a new price for every available product: basePricePerUnit times tierInflation for
        /// its tier, rounded to cents, then times the multiplier and rounded again. For example,
        /// base 2.00 with inflation 1.5 gives 3.00, and a 2.0 multiplier sends 6.00. The sound
        /// command is sent once per product.
        /// </summary>
        private void ChangeAllPrices()
        {
            if (product_list != null && product_list.availableProducts.Count > 0)
            {
                foreach (int availableProduct in product_list.availableProducts)
                {
                    
                    float tierInflation = product_list.tierInflation[product_list.productPrefabs[availableProduct].GetComponent<Data_Product>().productTier];
                    float marketPrice = product_list.productPrefabs[availableProduct].GetComponent<Data_Product>().basePricePerUnit * tierInflation;
                    float roundedMarketPrice = Mathf.Round(marketPrice * 100f) / 100f;
                    FirstPersonController.Instance.GetComponent<PlayerNetwork>().CmdPlayPricingSound();
                    product_list.CmdUpdateProductPrice(availableProduct, Mathf.Round(roundedMarketPrice * PriceMultiplier.Value * 100f) / 100f);
                }
            }

            // Updates the visible labels locally to match. Each text keeps its first character,
            // and the rest becomes market times multiplier in F2 format, e.g. 3.00 × 2 shows
            // "6.00" after that character.
            foreach (var pair in priceLabels)
            {
                pair.Key.text = pair.Key.text[0].ToString() + (pair.Value * PriceMultiplier.Value).ToString("F2");

                // Colours with the value rounded to cents. At the default multiplier of 2, a price
                // of 6.00 on a 3.00 market compares equal to double and takes the blue colour.
                ChangePriceColors(pair.Key, Mathf.Round(pair.Value * PriceMultiplier.Value * 100f) / 100f, pair.Value);
            }
        }

        private void OnLeftArrowClick()
        {
            // The multiplier is first rounded to one decimal and then stepped by 0.1, which stops
            // float drift from piling up over repeated clicks; e.g. 1.9999 becomes 2.0 and then
            // 1.9. It stops at 0.1, so repeated clicks never take it to zero or below.
            PriceMultiplier.Value = Mathf.Max(0.1f, Mathf.Floor(PriceMultiplier.Value * 10f + 0.5f) / 10f - 0.1f);
        }

        /// <summary>
        /// Rounds to one decimal, then adds 0.1, with no upper limit; 2.04 becomes 2.0 and then
        /// 2.1.
        /// </summary>
        private void OnRightArrowClick()
        {
            PriceMultiplier.Value = Mathf.Floor(PriceMultiplier.Value * 10f + 0.5f) / 10f + 0.1f;
        }

        /// <summary>
        /// IMGUI calls this several times per frame, once per event. Clicks are caught by testing
        /// MouseDown against each rect, so the textures are drawn with no button skin, and each
        /// press acts once.
        /// </summary>
        private void OnGUI()
        {
            if (showSetAllPriceGUI)
            {
                float buttonWidth = 150f;
                float buttonHeight = 30f;
                float arrowSize = 30f;

                // Centres the control horizontally; on a 1920-pixel-wide screen startX is (1920 −
                // 150) / 2 = 885.
                float startX = (Screen.width - (buttonWidth)) / 2;
                float startY = 20f;

                Rect buttonRect = new Rect(startX, startY, buttonWidth, buttonHeight);
                GUI.DrawTexture(buttonRect, buttonImage);

                // ToString prints the float as stored, so a value reached by stepping can show
                // extra digits.
                GUI.Label(buttonRect, "Set all Price: " + PriceMultiplier.Value.ToString() + "x", new GUIStyle
                {
                    alignment = TextAnchor.MiddleCenter,
                    normal = { textColor = Color.white }
                });

                if (buttonRect.Contains(Event.current.mousePosition) && Event.current.type == EventType.MouseDown)
                {
                   
                    ChangeAllPrices();
                }
                // Left Arrow Button
                float leftArrowX = startX - arrowSize - 10; // 10 pixels left of the button
                Rect leftArrowRect = new Rect(leftArrowX, startY, arrowSize, arrowSize);
                GUI.DrawTexture(leftArrowRect, buttonArrowLImage);
                if (leftArrowRect.Contains(Event.current.mousePosition) && Event.current.type == EventType.MouseDown)
                {
                    OnLeftArrowClick();
                }
                // Right Arrow Button
                float rightArrowX = startX + buttonWidth + 10; // 10 pixels right of the button
                Rect rightArrowRect = new Rect(rightArrowX, startY, arrowSize, arrowSize);
                GUI.DrawTexture(rightArrowRect, buttonArrowRImage);
                if (rightArrowRect.Contains(Event.current.mousePosition) && Event.current.type == EventType.MouseDown)
                {
                    OnRightArrowClick();
                }
            }
            if (showGUI)
            {
                // The window id is 0. Storing the returned rect keeps the position the user
                // dragged it to.
                windowRect = GUILayout.Window(0, windowRect, DrawColorWindow, "Color Settings");
            }
        }

        /// <summary>
        /// Layout callback for the settings window, run on every GUI event. The sliders edit local
        /// copies of the thresholds, and each colour section reads its hex text, then parses it on
        /// Apply or restores a fixed default on Reset.
        /// </summary>
        private void DrawColorWindow(int windowID)
        {
            GUILayout.Label("Set Price Thresholds");
            float tempOrangeThresh = ThresholdOrange.Value;
            float tempYellowThresh = ThresholdYellow.Value;

            GUILayout.Label($"Orange Threshold: {tempOrangeThresh:F1}");
            // The slider allows only 1.0 to 2.0. Values outside that range can come only from the
            // config file.
            tempOrangeThresh = GUILayout.HorizontalSlider(tempOrangeThresh, 1.0f, 2f);

            if (GUILayout.Button("Apply"))
            {
                ThresholdOrange.Value = tempOrangeThresh;
            }
            if (GUILayout.Button("Reset (Default: 1.5)"))
            {
                tempOrangeThresh = 1.5f;
                ThresholdOrange.Value = tempOrangeThresh;
            }

            GUILayout.Label($"Yellow Threshold: {tempYellowThresh:F1}");
            tempYellowThresh = GUILayout.HorizontalSlider(tempYellowThresh, 1.0f, 2f);

            if (GUILayout.Button("Apply"))
            {
                ThresholdYellow.Value = tempYellowThresh;
            }
            if (GUILayout.Button("Reset (Default: 1.7)"))
            {
                tempYellowThresh = 1.7f;
                ThresholdYellow.Value = tempYellowThresh;
            }
            // These two lines run on every call, so the slider position is stored right away,
            // rounded to one decimal, even without Apply. For example, 1.46 becomes Floor(15.1) /
            // 10 = 1.5.
            ThresholdOrange.Value = Mathf.Floor(tempOrangeThresh * 10f + 0.5f) / 10f;
            ThresholdYellow.Value = Mathf.Floor(tempYellowThresh * 10f + 0.5f) / 10f;
            GUILayout.Space(10);

            GUILayout.Label("Change Colors (Hex format)");

            // Indexes 0 to 5 follow the six colour sections from red to magenta. Reset restores
            // these values, and so does Apply when the text does not parse.
            string[] defaultHexes = { "FF0000", "FF7F00", "FFFF00", "00FF00", "0000FF", "FF00FF" };


            GUILayout.Label("At or below market price");
            // The field returns the edited text each call. It is kept in the instance field so
            // edits survive between calls.
            hexColorRed = GUILayout.TextField(hexColorRed);

            GUILayout.BeginHorizontal();

            if (GUILayout.Button("Apply"))
            {
                // WithHash adds a leading "#" when it is missing, because TryParseHtmlString
                // needs it for hex input. Invalid input leaves the colour as it is and puts the
                // default hex back into the field.
                if (ColorUtility.TryParseHtmlString(WithHash(hexColorRed), out Color newColor))
                {
                    ColorRed.Value = newColor;
                }
                else
                {
                    hexColorRed = defaultHexes[0]; // Default to red if invalid hex
                }
            }
            if (GUILayout.Button("Reset (Default RED: FF0000)"))
            {
                hexColorRed = defaultHexes[0];
                // Reset parses a fixed string, so the colour and the text field go back to the
                // same value.
                if (ColorUtility.TryParseHtmlString("#FF0000", out Color newColor))
                {
                    ColorRed.Value = newColor;
                }
            }

            GUILayout.EndHorizontal();
            GUILayout.Space(10);
            GUILayout.Label("Slightly above market price");
            hexColorOrange = GUILayout.TextField(hexColorOrange);
            GUILayout.BeginHorizontal();

            if (GUILayout.Button("Apply"))
            {
                if (ColorUtility.TryParseHtmlString(WithHash(hexColorOrange), out Color newColor))
                {
                    ColorOrange.Value = newColor;
                }
                else
                {
                    hexColorOrange = defaultHexes[1]; // Default to orange if invalid hex
                }
            }
            if (GUILayout.Button("Reset (Default ORANGE: FF7F00)"))
            {
                hexColorOrange = defaultHexes[1];
                if (ColorUtility.TryParseHtmlString("#FF7F00", out Color newColor))
                {
                    ColorOrange.Value = newColor;
                }
            }

            GUILayout.EndHorizontal();
            GUILayout.Space(10);
            GUILayout.Label("Moderately above market price");
            hexColorYellow = GUILayout.TextField(hexColorYellow);

            GUILayout.BeginHorizontal();

            if (GUILayout.Button("Apply"))
            {
                if (ColorUtility.TryParseHtmlString(WithHash(hexColorYellow), out Color newColor))
                {
                    ColorYellow.Value = newColor;
                }
                else
                {
                    hexColorYellow = defaultHexes[2]; // Default to yellow if invalid hex
                }
            }
            if (GUILayout.Button("Reset (Default YELLOW: FFFF00)"))
            {
                hexColorYellow = defaultHexes[2];
                if (ColorUtility.TryParseHtmlString("#FFFF00", out Color newColor))
                {
                    ColorYellow.Value = newColor;
                }
            }

            GUILayout.EndHorizontal();

            GUILayout.Space(10);
            GUILayout.Label("Well above market price");
            hexColorGreen = GUILayout.TextField(hexColorGreen);

            GUILayout.BeginHorizontal();

            if (GUILayout.Button("Apply"))
            {
                if (ColorUtility.TryParseHtmlString(WithHash(hexColorGreen), out Color newColor))
                {
                    ColorGreen.Value = newColor;
                }
                else
                {
                    hexColorGreen = defaultHexes[3]; // Default to green if invalid hex
                }
            }
            if (GUILayout.Button("Reset (Default GREEN: 00FF00)"))
            {
                hexColorGreen = defaultHexes[3];
                if (ColorUtility.TryParseHtmlString("#00FF00", out Color newColor))
                {
                    ColorGreen.Value = newColor;
                }
            }

            GUILayout.EndHorizontal();
            GUILayout.Space(10);
            GUILayout.Label("Exactly double market price");
            hexColorBlue = GUILayout.TextField(hexColorBlue);

            GUILayout.BeginHorizontal();

            if (GUILayout.Button("Apply"))
            {
                if (ColorUtility.TryParseHtmlString(WithHash(hexColorBlue), out Color newColor))
                {
                    ColorBlue.Value = newColor;
                }
                else
                {
                    hexColorBlue = defaultHexes[4]; // Default to blue if invalid hex
                }
            }
            if (GUILayout.Button("Reset (Default BLUE: 0000FF)"))
            {
                hexColorBlue = defaultHexes[4];
                if (ColorUtility.TryParseHtmlString("#0000FF", out Color newColor))
                {
                    ColorBlue.Value = newColor;
                }
            }

            GUILayout.EndHorizontal();
            GUILayout.Space(10);
            GUILayout.Label("More than double market price");
            hexColorMagenta = GUILayout.TextField(hexColorMagenta);

            GUILayout.BeginHorizontal();

            if (GUILayout.Button("Apply"))
            {
                if (ColorUtility.TryParseHtmlString(WithHash(hexColorMagenta), out Color newColor))
                {
                    ColorMagenta.Value = newColor;
                }
                else
                {
                    hexColorMagenta = defaultHexes[5]; // Default to magenta if invalid hex
                }
            }
            if (GUILayout.Button("Reset (Default MAGENTA: FF00FF)"))
            {
                hexColorMagenta = defaultHexes[5];
                if (ColorUtility.TryParseHtmlString("#FF00FF", out Color newColor))
                {
                    ColorMagenta.Value = newColor;
                }
            }

            GUILayout.EndHorizontal();
            GUILayout.Space(10);
            GUILayout.Label($"Change Color Options Key ({ColorOptionsKey.Value})");

            if (GUILayout.Button("Change Key"))
            {
                isChangingKey = true;
            }

            // While waiting, the next KeyDown event that reaches this window becomes the options
            // key, and Escape cancels. Update reads the new key from the next frame.
            if (isChangingKey)
            {
                GUILayout.Label("Press any key to assign... (Press Escape to cancel)");
                Event keyEvent = Event.current;
                if (keyEvent.type == EventType.KeyDown)
                {
                    if (keyEvent.keyCode == KeyCode.Escape)
                    {
                        isChangingKey = false;
                    }
                    else
                    {
                        ColorOptionsKey.Value = keyEvent.keyCode;
                        isChangingKey = false;
                    }
                }
            }

            // Called last so the controls above get their clicks first; with no rect argument, the
            // whole window can be dragged.
            GUI.DragWindow();
        }
        /// <summary>
        /// Picks one colour band from the ratio of player price to market price. With market 3.00
        /// and thresholds 1.5 and 1.7, a price of 3.00 is red, 4.00 orange, 4.80 yellow, 5.40
        /// green, 6.00 blue and 7.00 magenta. Callers pass values rounded to cents, which lets the
        /// exact double test match.
        /// </summary>
        private void ChangePriceColors(TextMeshProUGUI tmp, float playerPrice, float marketPrice)
        {
            if (playerPrice <= marketPrice)
            {
                tmp.color = ColorRed.Value;
            }
            else if (playerPrice > marketPrice && playerPrice < marketPrice * ThresholdOrange.Value)
            {
                // When the orange threshold equals the set-all multiplier, prices in this band
                // take the yellow colour instead of orange.
                if (ThresholdOrange.Value != PriceMultiplier.Value)
                    tmp.color = ColorOrange.Value;
                else
                    tmp.color = ColorYellow.Value;
            }
            else if (playerPrice >= marketPrice * ThresholdOrange.Value && playerPrice < marketPrice * ThresholdYellow.Value)
            {
                // When the yellow threshold equals the multiplier, this band takes green instead
                // of yellow.
                if (ThresholdYellow.Value != PriceMultiplier.Value)
                    tmp.color = ColorYellow.Value;
                else
                    tmp.color = ColorGreen.Value;
            }
            else if (playerPrice >= marketPrice * ThresholdYellow.Value && playerPrice < marketPrice * 2f)
            {
                tmp.color = ColorGreen.Value;
            }
            else if (playerPrice == marketPrice * 2f)
            {
                tmp.color = ColorBlue.Value;
            }
            else if (playerPrice > marketPrice * 2f)
            {
                tmp.color = ColorMagenta.Value;
            }
        }

        /// <summary>
        /// A pass-through postfix: Harmony uses the returned enumerator as the method's result. The
        /// original enumerator is never iterated, so only this coroutine runs. It builds one row
        /// per available product, filling name, brand, sprite, market price, player price and the
        /// selection button's ProductID, and colours the row by the group of its tier.
        /// </summary>
        [HarmonyPatch(typeof(PricingMachine), "Generation")]
        class PricingMachine_Generation_Patch
        {
            [HarmonyPostfix]
            static IEnumerator Postfix_Generation(IEnumerator original, PricingMachine __instance)
            {
                // pListing is private on PricingMachine, so it is read through Traverse.
                var pListing = Traverse.Create(__instance).Field("pListing").GetValue<ProductListing>();

                List<int> availableProducts = pListing.availableProducts;
                int counter = 0;
                foreach (int item in availableProducts)
                {
                    GameObject gameObject = UnityEngine.Object.Instantiate(__instance.UIPricingPrefabOBJ, __instance.UIproductsContainer.transform);
                    // The name comes from the localization key "product" followed by the product
                    // ID.
                    gameObject.transform.Find("ProductName").GetComponent<TextMeshProUGUI>().text = LocalizationManager.instance.GetLocalizationString("product" + item.ToString());
                    gameObject.transform.Find("BrandName").GetComponent<TextMeshProUGUI>().text = pListing.productPrefabs[item].GetComponent<Data_Product>().productBrand;
                    gameObject.transform.Find("ProductBCK/ProductImage").GetComponent<Image>().sprite = pListing.productSprites[item];
                    float tierInflation = pListing.tierInflation[pListing.productPrefabs[item].GetComponent<Data_Product>().productTier];
                    float marketPrice = pListing.productPrefabs[item].GetComponent<Data_Product>().basePricePerUnit * tierInflation;
                    gameObject.transform.Find("MarketPriceBCK/MarketPrice").GetComponent<TextMeshProUGUI>().text = pListing.ConvertFloatToTextPrice(marketPrice);
                    float playerPrice = pListing.productPlayerPricing[item];
                    gameObject.transform.Find("YourPriceBCK/YourPrice").GetComponent<TextMeshProUGUI>().text = pListing.ConvertFloatToTextPrice(playerPrice);
                    gameObject.transform.Find("SelectionButton").GetComponent<PlayMakerFSM>().FsmVariables.GetFsmInt("ProductID").Value = item;
                    int productTier = pListing.productPrefabs[item].GetComponent<Data_Product>().productTier;
                    // The row background comes from groupsColors, indexed by the group that
                    // productGroups gives for the tier.
                    int groupNum = pListing.productGroups[productTier];
                    gameObject.GetComponent<Image>().color = pListing.groupsColors[groupNum];

                    // Both prices are rounded to cents. That matches the values NumberAccept and
                    // ChangeAllPrices later pass to ChangePriceColors for the same label.
                    float roundedMarketPrice = Mathf.Round(marketPrice * 100f) / 100f;
                    float roundedPlayerPrice = Mathf.Round(playerPrice * 100f) / 100f;
                    BepInExPlugin.Instance.priceLabels.Add(gameObject.transform.Find("YourPriceBCK/YourPrice").GetComponent<TextMeshProUGUI>(), roundedMarketPrice);
                    
                    BepInExPlugin.Instance.ChangePriceColors(gameObject.transform.Find("YourPriceBCK/YourPrice").GetComponent<TextMeshProUGUI>(), roundedPlayerPrice, roundedMarketPrice);
                    counter++;
                    // Yields one frame after every 20 rows so instantiation spreads over frames;
                    // 45 products yield after rows 20 and 40, then once more at the end.
                    if (counter >= 20)
                    {
                        counter = 0;
                        yield return null;
                    }
                }
                // One more frame is yielded before the private generating flag is cleared through
                // Traverse.
                yield return null;
                Traverse.Create(__instance).Field("generating").SetValue(false);
            }
        }

        /// <summary>
        /// The prefix always returns false, so the original NumberAccept never runs and this code
        /// does all the price entry. Private machine state is read through Traverse.
        /// </summary>
        [HarmonyPatch(typeof(PricingMachine), "NumberAccept")]
        class PricingMachine_NumberAccept_Patch
        {
            [HarmonyPrefix]
            static bool Prefix_NumberAccept(PricingMachine __instance)
            {
                var pListing = Traverse.Create(__instance).Field("pListing").GetValue<ProductListing>();                   
                var currentProductID = Traverse.Create(__instance).Field("currentProductID").GetValue<int>();
                var basefloatString = Traverse.Create(__instance).Field("basefloatString").GetValue<string>();
                var currentTMPToUpdate = Traverse.Create(__instance).Field("currentTMPToUpdate").GetValue<TextMeshProUGUI>();            
                float price;
                // Does nothing when no product is selected (ID −1), when the input is empty, or
                // when it ends with a comma.
                if (currentProductID == -1 || basefloatString.Length == 0 || (basefloatString.Substring(basefloatString.Length - 1, 1) == ","))
                    return false;

                // Parsing follows the current culture; text that does not parse changes nothing.
                if(float.TryParse(basefloatString, out price))
                {
                    // Rounds to cents, e.g. 2.456 becomes 2.46.
                    price = Mathf.Round(price * 100f) / 100f;
                    // An unchanged price skips the label update, the sound and the network
                    // command.
                    if (pListing.productPlayerPricing[currentProductID] != price)
                    { 
                        currentTMPToUpdate.text = pListing.ConvertFloatToTextPrice(price);
                        __instance.pricingYourPrice.text = pListing.ConvertFloatToTextPrice(price);
                        FirstPersonController.Instance.GetComponent<PlayerNetwork>().CmdPlayPricingSound();
                        pListing.CmdUpdateProductPrice(currentProductID, price);

                        // The market price is computed again here in the same way as in
                        // Generation, so the recoloured label uses the same band edges.
                        float tierInflation = pListing.tierInflation[pListing.productPrefabs[currentProductID].GetComponent<Data_Product>().productTier];
                        float marketPrice = pListing.productPrefabs[currentProductID].GetComponent<Data_Product>().basePricePerUnit * tierInflation;
                        float roundedMarketPrice = Mathf.Round(marketPrice * 100f) / 100f;

                        BepInExPlugin.Instance.ChangePriceColors(currentTMPToUpdate, price, roundedMarketPrice);
                    }

                 }

                return false;
            }
        }
        

        [HarmonyPatch(typeof(PricingMachine), "OnEnable")]
        class PricingMachine_OnEnable_Patch
        {
            [HarmonyPostfix]
            static void Postfix_OnEnable(PricingMachine __instance)
            {

                // The lookup runs only while buttonImage is still null. Once it is found, the
                // arrow textures are not searched again, even if they were missing.
                if (BepInExPlugin.Instance.buttonImage == null)
                {
                    // Searches every loaded Texture2D, including ones not in a scene, and matches
                    // by exact name. A texture that is not found stays null.
                    Texture2D[] allTextures = Resources.FindObjectsOfTypeAll<Texture2D>();
                    Texture2D foundTexture = allTextures.FirstOrDefault(texture => texture.name == "Rounded Outline 1024px - 2x");
                    if (foundTexture != null)
                    {
                        BepInExPlugin.Instance.buttonImage = foundTexture; // Found and assigned
                    }
                    Texture2D foundTextureL = allTextures.FirstOrDefault(texture => texture.name == "Arrow 1 L");
                    if (foundTextureL != null)
                    {
                        BepInExPlugin.Instance.buttonArrowLImage = foundTextureL; // Found and assigned
                    }
                    Texture2D foundTextureR = allTextures.FirstOrDefault(texture => texture.name == "Arrow 1 R");
                    if (foundTextureR != null)
                    {
                        BepInExPlugin.Instance.buttonArrowRImage = foundTextureR; // Found and assigned
                    }
                }
                ProductListing pListing = Traverse.Create(__instance).Field("pListing").GetValue<ProductListing>();

                // The set-all control is shown only while a pricing machine is enabled, and the
                // most recent listing is kept for ChangeAllPrices.
                BepInExPlugin.Instance.showSetAllPriceGUI = true;
                BepInExPlugin.Instance.product_list = pListing;
            }
        }



        /// <summary>
        /// Hides the set-all control when the machine is disabled; product_list keeps the last
        /// listing.
        /// </summary>
        [HarmonyPatch(typeof(PricingMachine), "OnDisable")]
        class PricingMachine_OnDisable_Patch
        {
            [HarmonyPostfix]
            static void Postfix_OnDisable(PricingMachine __instance)
            {
                BepInExPlugin.Instance.showSetAllPriceGUI = false;
            }
        }
    }
}
