// Stand-in for the game's pricing scene, built in code: the listing with its tiers and groups, the
// player, localisation, the pricing machine (inactive until opened) with its tile prefab, container
// and price display, and the three textures the plugin looks for, as blank placeholders.
using StarterAssets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PricingScene
{
    public readonly ProductListing Listing;
    public readonly PlayerNetwork Player;
    public readonly PricingMachine Machine;

    public PricingScene()
    {
        Engine.Reset();
        Listing = new GameObject("GameData").AddComponent<ProductListing>();
        Listing.tierInflation = new[] { 1f, 1.1f, 1.25f };
        Listing.productGroups = new[] { 0, 0, 1 };
        Listing.groupsColors = new[] { new Color(0.8f, 0.9f, 1f), new Color(1f, 0.9f, 0.6f) };
        var player = new GameObject("Player");
        Player = player.AddComponent<PlayerNetwork>();
        player.AddComponent<FirstPersonController>();
        new GameObject("Localization").AddComponent<LocalizationManager>();

        var tile = new GameObject("PricingTile");
        tile.AddComponent<Image>();
        foreach (string path in new[] { "ProductName", "BrandName", "MarketPriceBCK/MarketPrice", "YourPriceBCK/YourPrice" })
            Child(tile, path).AddComponent<TextMeshProUGUI>();
        Child(tile, "ProductBCK/ProductImage").AddComponent<Image>();
        Child(tile, "SelectionButton").AddComponent<PlayMakerFSM>();

        var machine = new GameObject("PricingMachine");
        machine.SetActive(false);
        Machine = machine.AddComponent<PricingMachine>();
        Machine.UIPricingPrefabOBJ = tile;
        Machine.UIproductsContainer = new GameObject("ProductsContainer");
        Machine.pricingYourPrice = new GameObject("PricingYourPrice").AddComponent<TextMeshProUGUI>();
        foreach (string texture in new[] { "Rounded Outline 1024px - 2x", "Arrow 1 L", "Arrow 1 R" })
            new Texture2D { name = texture };
    }

    static GameObject Child(GameObject parent, string path)
    {
        foreach (string name in path.Split('/'))
        {
            var child = parent.transform.Find(name)?.gameObject ?? new GameObject(name);
            child.transform.SetParent(parent.transform);
            parent = child;
        }
        return parent;
    }

    /// <summary>Adds an available product and its localised name; returns its id.</summary>
    public int AddProduct(string name, string brand, int tier, float basePrice, float price)
    {
        int id = Listing.productPrefabs.Count;
        var product = new GameObject(name).AddComponent<Data_Product>();
        (product.productTier, product.basePricePerUnit, product.productBrand) = (tier, basePrice, brand);
        Listing.productPrefabs.Add(product.gameObject);
        Listing.productSprites.Add(new Sprite { name = name });
        Listing.productPlayerPricing.Add(price);
        Listing.availableProducts.Add(id);
        LocalizationManager.instance.strings["product" + id] = name;
        return id;
    }

    /// <summary>The product id in a tile's SelectionButton FSM.</summary>
    public static int ProductID(Transform tile) => tile.Find("SelectionButton").GetComponent<PlayMakerFSM>().FsmVariables.GetFsmInt("ProductID").Value;

    /// <summary>The tile the machine built for a product, or null.</summary>
    public GameObject Tile(int productID)
    {
        var container = Machine.UIproductsContainer.transform;
        for (int i = 0; i < container.childCount; i++)
            if (ProductID(container.GetChild(i)) == productID)
                return container.GetChild(i).gameObject;
        return null;
    }
}
