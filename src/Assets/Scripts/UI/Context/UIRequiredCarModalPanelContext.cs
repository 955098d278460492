/*
 * Shows a required car's image; the garage button closes the panel, marks that car as the
 * preferred start and switches to the garage state.
 */
using Conditions;
using DB.Meta;
using DynamicModels;
using DI;
using UI.Context;
using UI.SmallComponents;
using UnityEngine;

public class UIRequiredCarModalPanelContext : BaseContext
{
    public CarHardcodedImage carImage;

    private int m_carId;

    public void Link(int id)
    {
        m_carId = id;
        carImage.Set(id);
    }

    public void OnGarageButton()
    {
        Back();
        CarSelection.PreferStartWithCar(m_carId);
        States.Change<GarageGUIState>();
    }
}
