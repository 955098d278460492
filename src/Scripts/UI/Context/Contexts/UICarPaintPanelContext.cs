/*
 * Paint panel that builds one color card per color record at Start and lets the player try colors
 * on the visible car. On activate it reads the car's current color into lastPaintedColor, and on
 * deactivate it paints that color back, so a color that is only previewed reverts unless
 * lastPaintedColor is changed through its setter in between. Card selection and color change
 * events keep at most the chosen card selected and refresh the car preview.
 */
using System.Collections.Generic;
using DB;
using DB.Meta;
using DI;
using DynamicModels;
using GlobalEventSystem;
using UI.Previews;
using UnityEngine;

public class UICarPaintPanelContext : BaseContext
{
    public GameObject colorCardsContent;
    public ColorCardTemplate colorCardTemplate;
    
    public Color lastPaintedColor { get; set; }
    public CarColorMetaMivatro lastSelectedColor { get; set; }
    
    private BaseModel m_model;
    private CarPreviews m_previews;
    private DynamicModels.CarSelection m_carSelection;
    private CustomizeCar m_customizeCar;
    private List<ColorCardTemplate> m_instantiatedColorCardTemplates;
    
    public override void OnActivate()
    {
        base.OnActivate();
        
        // m_carSelection comes from Awake; without it no car is bound and deactivation has nothing
        // to restore.
        if (m_carSelection != null)
        {
            m_customizeCar = m_carSelection.visibleCar.GetComponent<CustomizeCar>();
            lastPaintedColor = m_customizeCar.GetCarColor();
        }
        
        DeselectCards();
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();

        if (m_customizeCar != null)
        {
            m_customizeCar.SetCarColor(lastPaintedColor); 
            // Cleared so that a later deactivate without a new activate does not repaint the car.
            m_customizeCar = null;
        }
    }
    
    private void Awake()
    {
        m_model = DependencyInjector.Resolve<BaseModel>();
        m_previews = DependencyInjector.Resolve<CarPreviews>();
        m_carSelection = DynamicModels.DynamicModelManager.Get<CarSelection>();
        m_instantiatedColorCardTemplates = new List<ColorCardTemplate>();
        UIUtils.SetActive(colorCardTemplate, false);
    }
    
    private void Start()
    {
        List<CarColorMetaMivatro> allColors = m_model.QueryAll<CarColorMetaMivatro>();

        for (int i = 0; i < allColors.Count; i++)
        {
            ColorCardTemplate newCartTemplate = Instantiate(colorCardTemplate);
            // Each instance name carries its color as six hex digits, so cards can be told apart
            // in the hierarchy.
            newCartTemplate.name = colorCardTemplate.name + " [#" + RGBToHex(allColors[i].color) + "]";
            newCartTemplate.transform.SetParent(colorCardsContent.transform, false);
            newCartTemplate.owner = owner;
            newCartTemplate.Init(allColors[i]);
            
            newCartTemplate.SelectedEvent += OnColorCardSelected;
            newCartTemplate.ColorChangedEvent += OnColorChanged;
            
            m_instantiatedColorCardTemplates.Add(newCartTemplate);
        }
    }

    private string GetHex(int val)
    {
        // Expects 0 to 15; the callers clamp or floor into that range.
        char[] digit = "0123456789ABCDEF".ToCharArray();
        return string.Empty + digit[val];
    }

    /// <summary>
    /// Channels are scaled to 0..255 and split into two hex digits; e.g. r = 1 gives 255,
    /// floor(255/16) = 15 and 255 % 16 = 15, so "FF"; r = 0.5 gives 127.5, floor 7 and round(15.5)
    /// = 16 clamped to 15, so "7F".
    /// </summary>
    private string RGBToHex(Color color)
    {
        float red   = color.r * 255;
        float green = color.g * 255;
        float blue  = color.b * 255;

        string s1 = GetHex(Mathf.FloorToInt(red / 16));
        string s2 = GetHex(Mathf.Min(15, Mathf.RoundToInt(red % 16)));

        string s3 = GetHex(Mathf.FloorToInt(green / 16));
        string s4 = GetHex(Mathf.Min(15, Mathf.RoundToInt(green % 16)));

        string s5 = GetHex(Mathf.FloorToInt(blue / 16));
        string s6 = GetHex(Mathf.Min(15, Mathf.RoundToInt(blue % 16)));

        return s1 + s2 + s3 + s4 + s5 + s6;
    }
    
    private void OnColorChanged()
    {
        // Rebuilds the preview of the currently selected car so that it shows the new color, then
        // clears every card selection.
        var selectedCar = m_model.GetById<PlayerCarMetaMivatro>(m_carSelection.currentCarId.Value);
        
        if (selectedCar != null)
        {
            m_previews.UpdatePreview(selectedCar);
        }
        
        DeselectCards();
    }
    
    private void OnColorCardSelected(ColorCardTemplate card)
    {
        DeselectCards(card);
        
        if (card != null)
        {
            lastSelectedColor = card.color;
        }
    }    

    private void DeselectCards(ColorCardTemplate exceptCard = null)
    {
        foreach (ColorCardTemplate card in m_instantiatedColorCardTemplates)
        {
            // With no exception card every card is deselected; otherwise all but the given one.
            if (exceptCard == null || card != exceptCard)
            {
                card.SetSelect(false);
            }
        }
    }
}
