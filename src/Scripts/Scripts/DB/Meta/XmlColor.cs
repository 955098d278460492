/*
 * XML-serializable wrapper around a Unity Color. It stores each channel as a 0 to 255 integer
 * attribute, defaults to black and converts implicitly in both directions.
 */
using Xml = System.Xml.Serialization;
using UnityEngine;

public class XmlColor
{
    private Color m_color;

    public XmlColor()
    {
        m_color = Color.black;
    }

    public XmlColor(Color c)
    {
        m_color = c;
    }

    public Color ToColor()
    {
        return m_color;
    }

    public void FromColor(Color c)
    {
        m_color = c;
    }

    /// <summary>
    /// Converting a null XmlColor throws.
    /// </summary>
    public static implicit operator Color(XmlColor x)
    {
        return x.ToColor();
    }

    public static implicit operator XmlColor(Color c)
    {
        return new XmlColor(c);
    }

    [Xml.XmlAttribute]
    public int r
    {
        // The value is truncated: 0.5 gives 127 (from 127.5), and reading 127 back gives about
        // 0.498, so round trips can drift.
        get { return (int)(255 * m_color.r); }
        set { m_color.r = value / 255.0f; }
    }

    [Xml.XmlAttribute]
    public int g
    {
        get { return (int)(255 * m_color.g); }
        set { m_color.g = value / 255.0f; }
    }

    [Xml.XmlAttribute]
    public int b
    {
        get { return (int)(255 * m_color.b); }
        set { m_color.b = value / 255.0f; }
    }

    [Xml.XmlAttribute]
    public int a
    {
        get { return (int)(255 * m_color.a); }
        set { m_color.a = value / 255.0f; }
    }
}
