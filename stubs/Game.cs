// Stand-in for the supermarket game's own classes, which can't run here: only the fields and methods
// the plugin reads (some through Traverse, by name), with bodies as small as lets the plugin run.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

public class ProductListing : MonoBehaviour
{
    public List<int> availableProducts = new List<int>();
    public List<GameObject> productPrefabs = new List<GameObject>();
    public List<Sprite> productSprites = new List<Sprite>();
    public List<float> productPlayerPricing = new List<float>();
    public float[] tierInflation;
    public int[] productGroups;
    public Color[] groupsColors;

    public void CmdUpdateProductPrice(int productID, float price) => productPlayerPricing[productID] = price;
    public string ConvertFloatToTextPrice(float price) => "$" + price.ToString("F2", CultureInfo.InvariantCulture);
}

public class Data_Product : MonoBehaviour
{
    public int productTier;
    public float basePricePerUnit;
    public string productBrand;
}

public class PricingMachine : MonoBehaviour
{
    public GameObject UIPricingPrefabOBJ;
    public GameObject UIproductsContainer;
    public TextMeshProUGUI pricingYourPrice;
    private ProductListing pListing;
#pragma warning disable CS0414 // cleared by the plugin through Traverse
    private bool generating;
#pragma warning restore CS0414
    private int currentProductID = -1;
    private string basefloatString = "";
    private TextMeshProUGUI currentTMPToUpdate;

    private void OnEnable()
    {
        pListing = Resources.FindObjectsOfTypeAll<ProductListing>().First();
        generating = true;
        StartCoroutine(Generation());
    }

    private IEnumerator Generation()
    {
        generating = false;
        yield break;
    }

    private void NumberAccept() { }
    private void OnDisable() { }

    /// <summary>What the tile's SelectionButton does: its FSM's product id and its price label become current.</summary>
    public void SelectTile(GameObject tile)
    {
        currentProductID = tile.transform.Find("SelectionButton").GetComponent<PlayMakerFSM>().FsmVariables.GetFsmInt("ProductID").Value;
        currentTMPToUpdate = tile.transform.Find("YourPriceBCK/YourPrice").GetComponent<TextMeshProUGUI>();
    }

    /// <summary>The typed text is accepted as the machine's keypad does, by calling NumberAccept by name.</summary>
    public void EnterPrice(string typed)
    {
        basefloatString = typed;
        Call("NumberAccept");
    }
}

public class PlayerNetwork : MonoBehaviour
{
    public int pricingSoundsPlayed;
    public void CmdPlayPricingSound() => pricingSoundsPlayed++;
}

namespace StarterAssets
{
    public class FirstPersonController : MonoBehaviour
    {
        public static FirstPersonController Instance;
        private void Awake() => Instance = this;
    }
}

public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager instance;
    public readonly Dictionary<string, string> strings = new Dictionary<string, string>();
    private void Awake() => instance = this;
    public string GetLocalizationString(string key) => strings[key];
}

public class FsmInt
{
    public int Value;
}

public class FsmVariables
{
    internal Dictionary<string, FsmInt> ints = new Dictionary<string, FsmInt>();
    public FsmInt GetFsmInt(string name) => ints.TryGetValue(name, out FsmInt v) ? v : ints[name] = new FsmInt();
}

public class PlayMakerFSM : MonoBehaviour
{
    public FsmVariables FsmVariables { get; private set; } = new FsmVariables();

    internal override Component Copy()
    {
        var copy = (PlayMakerFSM)base.Copy();
        copy.FsmVariables = new FsmVariables { ints = FsmVariables.ints.ToDictionary(p => p.Key, p => new FsmInt { Value = p.Value.Value }) };
        return copy;
    }
}
