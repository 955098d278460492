/*
 * Garage button that shows the car last selected. On each enable it reads the saved selection,
 * finds that car's meta among all cars, loads its preview into carImage and fills in its info. The
 * preview provider is freed when the button is destroyed.
 */
using DB.Meta;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class GarageButton : MonoBehaviour
{
    public Image carImage;
    public CarInfoSetter carInfo;
    private UI.Previews.IPreviewImageProvider m_carPreview;

    private void OnEnable()
    {
        var selectionSaveData = DI.DependencyInjector.Resolve<SaveData.SaveDataProxy>().Get<SaveData.CarSelectionSaveData>();
        LinkToCar(selectionSaveData.lastCarSelectedId);
    }

    void OnDestroy()
    {
        if (m_carPreview != null)
        {
            m_carPreview.Free(carImage);
            m_carPreview = null;
        }
    }

    public void LinkToCar(int carId)
    {
        // An id that matches no car finds null, and the button keeps its current content.
        var metaMivatro = CarServiceManager.allCars.Find(target => target.id == carId);
        this.LinkToCar(metaMivatro);
    }

    public void LinkToCar(PlayerCarMetaMivatro metaMivatro)
    {
        if (metaMivatro != null)
        {
            m_carPreview = UIUtils.LoadCarPreviewImage(metaMivatro, carImage);
            carInfo.SetCar(metaMivatro);
        }
    }
}
