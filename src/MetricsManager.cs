/*
 * Each public method builds a string-to-string payload and sends it to Swrve as a named event,
 * except UpdateInventoryAttributes, which sends user attributes. Coin counts, map node and
 * equipment are read from SaveSystem when the call is made. The only state is usedAllItems:
 * PlayerCompleteBattle and PlayerExitBattle clear it, so UsedAllItems can report again in the next
 * battle.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lazily created singleton that reports play analytics as Swrve events and user attributes.
/// </summary>
public sealed class MetricsManager
{
    private static volatile MetricsManager m_Instance;
    private static object syncLock = new object();
    public static MetricsManager Instance
    {
        get
        {
            lock ( syncLock )
            {
                if ( m_Instance == null )
                {
                    m_Instance = new MetricsManager();
                }
                return m_Instance;
            }
        }
    }

    // Reported once per battle, though the battle UI reports it on every refresh.
    private bool usedAllItems = false;

    private MetricsManager()
    {
    }

    private void NamedEvent( string name, Dictionary<string, string> payload )
    {
        SwrveComponent.Instance.SDK.NamedEvent( name, payload );
    }

    public void UsedAllItems( bool used )
    {
        // Reports only a change from false to true: calls with true, true, false, true send two
        // events.
        if ( used && !usedAllItems )
            NamedEvent( "UsedAllItems", new Dictionary<string, string>() {{ "NodeName", SaveSystem.Instance.curMapNode }} );
        usedAllItems = used;
    }

    public void MagicEquipped( BlackJackPlayer player )
    {
        // A spell's name comes from its Key; with no spells, Spells is sent as an empty string and
        // NumSpells as "0".
        List<string> spells = player.equippedSpells.ConvertAll( s => s.Key.name );
        NamedEvent( "MagicEquipped", new Dictionary<string, string>() {{ "Spells", string.Join( ",", spells.ToArray() ) }, { "NumSpells", spells.Count.ToString() }} );
    }

    public void PlayerCompleteBattle( bool won, BlackJackPlayer player, List<BlackJackPlayer> enemies )
    {
        usedAllItems = false;
        // A null player is reported with health "0"; enemies is read without a null check.
        NamedEvent( "PlayerCompleteBattle", new Dictionary<string, string>() {
            { "NodeName", SaveSystem.Instance.curMapNode }, { "Won", won.ToString() },
            { "PlayerHealth", player != null ? player.Health.ToString() : "0" }, { "RemainingEnemies", enemies.Count.ToString() } } );
    }

    public void PlayerExitBattle()
    {
        usedAllItems = false;
        NamedEvent( "PlayerExitBattle", new Dictionary<string, string>() {{ "NodeName", SaveSystem.Instance.curMapNode }} );
    }

    public void NotEnoughCoins()
    {
        NamedEvent( "NotEnoughCoins", new Dictionary<string, string>() {{ "Coins", SaveSystem.Instance.Money.ToString() }} );
    }

    public void BuyButtonClick()
    {
        NamedEvent( "BuyCoinsClicked", new Dictionary<string, string>() {{ "Coins", SaveSystem.Instance.Money.ToString() }} );
    }

    public void StoreTabChanged( CharacterCreateUI.StoreMode mode )
    {
        NamedEvent( "StoreTabChanged", new Dictionary<string, string>() {{ "Tab", mode.ToString() }} );
    }

    /// <summary>
    /// The equipped gear, one attribute per slot ("EquippedHelmet" ...), and the spell slots.
    /// </summary>
    public void UpdateInventoryAttributes()
    {
        Dictionary<string, string> attributes = new Dictionary<string, string>();
        // Keys come from the enum names, so Helmet gives "EquippedHelmet"; several items in one
        // slot are joined with commas. Dictionary.Add throws on a repeated key, so each slot
        // appears only once in this array.
        foreach ( CharacterInventory.SLOTS slot in new CharacterInventory.SLOTS[] { CharacterInventory.SLOTS.Helmet, CharacterInventory.SLOTS.Chest, CharacterInventory.SLOTS.Leg, CharacterInventory.SLOTS.Weapon } )
            attributes.Add( "Equipped" + slot, string.Join( ",", SaveSystem.Instance.GetEquippedItemNames( slot ).ToArray() ) );
        attributes.Add( "SpellSlots", SaveSystem.Instance.spellSlots.ToString() );
        SwrveComponent.Instance.SDK.UserUpdate( attributes );
    }
}
