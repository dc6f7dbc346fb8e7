/*
 * Stand-in for the game's own classes (global namespace), with the fields the plug-in reads and
 * the singletons it calls. A singleton is set by its Awake, as the game's own are. Private fields
 * keep the names the plug-in reads them by; the host's part sets them as the game would.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public sealed class RunManager : MonoBehaviour
{
    public static RunManager instance;
    /// <summary>Whether the level in play is the main menu.</summary>
    public bool mainMenuCurrent;
    private void Awake() => instance = this;
}

public static class SemiFunc
{
    public enum itemType { healthPack, item_upgrade, player_upgrade, power_crystal, pocket_cart, grenade }
    public static bool IsMainMenu() => RunManager.instance && RunManager.instance.mainMenuCurrent;
    public static PlayerAvatar PlayerAvatarLocal() => PlayerAvatar.local;
    public static string PlayerGetSteamID(PlayerAvatar player) => player.steamID;
}

public sealed class PlayerAvatar : MonoBehaviour
{
    /// <summary>The local player's avatar, set by the host's part.</summary>
    public static PlayerAvatar local;
    public string steamID;
}

public sealed class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, int> playerUpgradeTumbleClimb = new();
    public Dictionary<string, int> playerUpgradeTumbleWings = new();
    public Dictionary<string, int> playerUpgradeDeathHeadBattery = new();
    private void Awake() => instance = this;
}

public sealed class HUD : MonoBehaviour
{
    public static HUD instance;
    public bool hidden;
    public GameObject hideParent;
    private void Awake() => instance = this;
}

public sealed class HUDCanvas : MonoBehaviour
{
    public static HUDCanvas instance;
    private void Awake() => instance = this;
}

public sealed class ItemInfoUI : MonoBehaviour
{
    public static ItemInfoUI instance;
    private VertexGradient originalGradient;
    private void Awake() => instance = this;
}

public sealed class CameraOverlay : MonoBehaviour
{
    public static CameraOverlay instance;
    private void Awake() => instance = this;
}

public sealed class PhysGrabber : MonoBehaviour
{
    public static PhysGrabber instance;
    public bool isLocal;
    public bool grabbed;
    private PhysGrabObject grabbedPhysGrabObject;
    private void Awake() => instance = this;
}

public sealed class PhysGrabObject : MonoBehaviour
{
    public bool dead;
    public float massOriginal;
    public Rigidbody rb;
}

public sealed class PhysGrabObjectImpactDetector : MonoBehaviour { public float fragility; }
public sealed class Durability : ScriptableObject { }

public sealed class ValuableObject : MonoBehaviour
{
    public Durability durabilityPreset;
    private float dollarValueCurrent;
    private float dollarValueOriginal;
    private bool dollarValueSet;
}

public sealed class Item : ScriptableObject
{
    public string itemName;
    public string description;
    public SemiFunc.itemType itemType;
}

public sealed class ItemAttributes : MonoBehaviour
{
    public Item item;
    private string cachedItemName;
    /// <summary>True while the game's own item prompt is off.</summary>
    private bool disableUI;
}

public sealed class ItemGun : MonoBehaviour
{
    public GameObject bulletPrefab;
    public int numberOfBullets = 1;
    public float shootCooldown;
    public float gunRange;
}

public sealed class ItemGunBullet : MonoBehaviour
{
    public bool hasHurtCollider;
    public HurtCollider hurtCollider;
}

public sealed class HurtCollider : MonoBehaviour
{
    public bool enemyLogic;
    public int enemyDamage;
    public bool enemyStun;
    public float enemyStunTime;
}

public sealed class ItemBattery : MonoBehaviour
{
    public bool hasBatteryVisuals;
    public bool batteryActive;
    public float batteryLife;
}

public sealed class ItemGrenade : MonoBehaviour { public float tickTime; }
public sealed class StunExplosion : MonoBehaviour { }
public sealed class ItemGrenadeExplosive : MonoBehaviour { }
public sealed class ItemGrenadeShockwave : MonoBehaviour { }
public sealed class ItemGrenadeDuctTaped : MonoBehaviour { }
public sealed class ItemHealthPack : MonoBehaviour { public int healAmount; }
public sealed class PowerCrystal : MonoBehaviour { }
public sealed class ItemMelee : MonoBehaviour { }

public sealed class ItemMeleeWhip : MonoBehaviour
{
    public HurtCollider crackHurtCollider;
    public float reach;
}

public sealed class ItemUpgrade : MonoBehaviour { }
public sealed class ItemUpgradePlayerHealth : MonoBehaviour { }
public sealed class ItemUpgradePlayerEnergy : MonoBehaviour { }
public sealed class ItemUpgradePlayerExtraJump : MonoBehaviour { }
public sealed class ItemUpgradePlayerGrabRange : MonoBehaviour { }
public sealed class ItemUpgradePlayerGrabStrength : MonoBehaviour { }
public sealed class ItemUpgradePlayerGrabThrow : MonoBehaviour { }
public sealed class ItemUpgradePlayerSprintSpeed : MonoBehaviour { }
public sealed class ItemUpgradePlayerCrouchRest : MonoBehaviour { }
public sealed class ItemUpgradePlayerTumbleLaunch : MonoBehaviour { }
public sealed class ItemUpgradeMapPlayerCount : MonoBehaviour { }
public sealed class ItemUpgradePlayerTumbleClimb : MonoBehaviour { }
public sealed class ItemUpgradePlayerTumbleWings : MonoBehaviour { }
public sealed class ItemUpgradeDeathHeadBattery : MonoBehaviour { }
public sealed class ValuableDesertEnergyCrystalChunk : MonoBehaviour { public float staminaRechargePerSecond; }
public sealed class ValuableDesertZeroGravCrystal : MonoBehaviour { public float lingerTime; }

public sealed class BuildName : MonoBehaviour
{
    /// <summary>The game writes its build label here; the plug-in patches it.</summary>
    private void Start() { }
}

public enum MenuPageIndex { Main, Lobby }
public class MenuPage : MonoBehaviour { }
public sealed class MenuPageMain : MonoBehaviour { public MenuButton discordButton; }
public sealed class MenuPageLobby : MonoBehaviour { public MenuButton startButton; }

public sealed class MenuManager : MonoBehaviour
{
    public static MenuManager instance;
    public List<MenuPages> menuPages = new();
    private void Awake() => instance = this;

    public sealed class MenuPages
    {
        public MenuPageIndex menuPageIndex;
        public GameObject menuPage;
    }

    /// <summary>Shows the page registered under the index and returns it.</summary>
    public MenuPage PageOpen(MenuPageIndex menuPageIndex)
    {
        var page = menuPages.Find(p => p.menuPageIndex == menuPageIndex)?.menuPage;
        if (!page) return null;
        page.SetActive(true);
        return page.GetComponent<MenuPage>();
    }
}

public sealed class MenuSelectableElement : MonoBehaviour { }

public sealed class MenuSelectionBoxColor : MonoBehaviour
{
    public Color colorIdle;
    public Color colorMoving;
}

public sealed class MenuButton : MonoBehaviour
{
    public string buttonTextString;
    public RectTransform rectTransformSelection;
    public bool resizeButton;
    public bool customHoverArea;
    public bool customColors;
    public Color colorNormal;
    public Color colorHover;
    public Color colorClick;

    // The button writes its configured text into its label when it wakes.
    private void Awake()
    {
        var label = GetComponentInChildren<TextMeshProUGUI>(true);
        if (label && buttonTextString != null) label.text = buttonTextString;
    }
}
