/*
 * Fills the public fields of a lazily created singleton from XML by reflection. RestoreData
 * matches each child element's tag to a field name, and Parse converts the trimmed text to that
 * field's type, recursing for array items. Fields with no element keep their previous or default
 * values.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Xml;
using UnityEngine;

/// <summary>
/// The designer's tuning values, read from Resources/XML/TuneMenu.xml: one element per field,
/// &lt;fieldName&gt;value&lt;/fieldName&gt;; a Vector3 is "x,y,z", a Color "r,g,b,a", array items are
/// separated by ';', an enum is its value's name.
/// </summary>
public sealed class TuneMenu : SerializableSingletonManager
{
    private static volatile TuneMenu m_Instance;
    private static object syncLock = new object();
    public static TuneMenu Instance
    {
        get
        {
            lock ( syncLock )
            {
                if ( m_Instance == null )
                {
                    m_Instance = new TuneMenu();
                }
                return m_Instance;
            }
        }
    }

    public bool useAssetBundles, fullUnlockForTesting, autoWin, tapToContinueLoading, oneBottledFairyPerBattle;
    public InAppPurchaseManager.AndroidStore store;
    public string version, SpyglassCutscene1, SpyglassCutscene2, azureURL, azureKey;
    public string SonyPrivacyPolicyURL, SonyTOSURL, SonyCustSupportURL, SonyCustSupportURLText, SonyGamesURL;
    public int CostOfBottledFairy, CoinsPerFBPost, CoinsPerTweet, ResultsCoinIncrementAmount;
    public int MaxNodes, MaxJokerNodes, maxSpellSlots, matchesPerVideoAd;
    public int[] spellSlotCost;
    // battle timers (seconds) and speeds (units per second)
    public float showResultsTime, enemyTurnInfoTimer, postSlideOffTimer, autoStayTimer, closeHeartsTime, processAttackWaitTime;
    public float oppoThinkTime, bjFXTime, showDamageTimer, tutorialFlashTimer, bottledFairyHealAmount;
    public float cardMoveSpeed, characterSlideSpeed, headBustScaleSpeed, heartMoveSpeed, heartScaleSpeed, healthBarSpeed;
    public float combatNumberBounceRadius, combatNumberBounceDecrement, maxArmor, splitHandYOffset;
    public float activeCharacterHeartScale, queuedCharacterHeartScale, headBustExtraWaveScale, characterStoreScale, initialMapZoom;
    public float[] headBustScale;
    public Vector3 characterOnScreenPos, characterOffScreenPos, allyHandPos, enemyHandPos;
    public Vector3 battleUIOrigin, battleUIResignPos, enemyTurnInfoPos;
    public Vector3[] headBustPos, headBustExtraWavePos;
    public Color colorGreen, damageColor, healColor;

    private TuneMenu()
    {
        LoadData();
    }

    public override string GetFileName()
    {
        return "TuneMenu";
    }

    public override void RestoreData( string data )
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml( data );
        foreach ( XmlNode node in doc.DocumentElement.ChildNodes )
        {
            if ( node.NodeType != XmlNodeType.Element )
                continue;
            // GetField(name) is case-sensitive and only sees public fields. An unknown tag logs a
            // warning and is skipped, so the load carries on.
            FieldInfo field = GetType().GetField( node.Name );
            if ( field == null )
                Debug.LogWarning( "TuneMenu: unknown setting " + node.Name );
            else
                field.SetValue( this, Parse( field.FieldType, node.InnerText.Trim() ) );
        }
    }

    private static object Parse( Type type, string text )
    {
        if ( type.IsArray )
        {
            // Empty items are kept, so "1;2;" gives three items, the last empty, which throws for
            // a number type. For example, "100; 250" for spellSlotCost splits into "100" and "
            // 250", each is trimmed, and they become int[] { 100, 250 }.
            string[] items = text.Split( ';' );
            Array array = Array.CreateInstance( type.GetElementType(), items.Length );
            for ( int i = 0; i < items.Length; i++ )
                array.SetValue( Parse( type.GetElementType(), items[ i ].Trim() ), i );
            return array;
        }
        if ( type.IsEnum )
            return Enum.Parse( type, text );
        if ( type == typeof( Vector3 ) || type == typeof( Color ) )
        {
            // InvariantCulture keeps '.' as the decimal separator whatever the device locale, so
            // "0.5,1,0" gives Vector3(0.5, 1, 0). Fewer than three components throws on indexing,
            // and components beyond those used are ignored.
            float[] v = Array.ConvertAll( text.Split( ',' ), s => float.Parse( s, CultureInfo.InvariantCulture ) );
            if ( type == typeof( Vector3 ) )
                return new Vector3( v[ 0 ], v[ 1 ], v[ 2 ] );
            // A three-part Color gets alpha 1, so "1,0,0" is opaque red.
            return new Color( v[ 0 ], v[ 1 ], v[ 2 ], v.Length > 3 ? v[ 3 ] : 1f );
        }
        // bool, int, float and string fields end up here; Convert accepts "True" or "False" in any
        // case for bool.
        return Convert.ChangeType( text, type, CultureInfo.InvariantCulture );
    }
}
