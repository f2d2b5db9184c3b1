/*
 * Records one action as a button choice plus an index, which XmlSerializer writes as the
 * attributes "button" and "idx".
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

public class MultiplayerAction
{
    public enum Buttons
    {
        /// <summary>
        /// Invalid is value zero, so an action built without arguments defaults to it.
        /// </summary>
        Invalid,
        Hit,
        Stay,
        Magic,
        Defend,
        DoubleDown,
        Split
    }

    [XmlAttribute("button")]
    public Buttons button;

    [XmlAttribute("idx")]
    public int index;

    /// <summary>
    /// XmlSerializer needs this public parameterless constructor.
    /// </summary>
    public MultiplayerAction() { }

    public MultiplayerAction(Buttons _button, int _index)
    {
        button = _button;
        index = _index;
    }

    public void Print()
    {
        Debug.Log("MultiplayerAction: button: " + button + " index: " + index);
    }
}
