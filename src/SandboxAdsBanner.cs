/*
 * Shows one ad banner, wires its buttons, and reports shown, closed and clicked events to the ads
 * manager's progress manager. Awake hides the container and binds the exit button once. ShowBanner
 * must run before either button is pressed, because ExitAction and ClickBannerAction read the
 * stored bannerData.
 */
using UnityEngine;
using UnityEngine.UI;

public class SandboxAdsBanner : MonoBehaviour
{
    public Transform bannerContainer;
    public Image bannerImage;
    public Button bannerButton;
    public Button exitButton;

    private BannerData bannerData;

    private void Awake()
    {
        bannerContainer.gameObject.SetActive(false);
        exitButton.onClick.AddListener(ExitAction);
    }

    public void ShowBanner(BannerData bannerData)
    {
        this.bannerData = bannerData;
        bannerContainer.gameObject.SetActive(true);
        bannerImage.sprite = bannerData.bannerImage;
        // Clears earlier listeners so that repeated ShowBanner calls don't stack handlers, and
        // each click acts once on the current ad.
        bannerButton.onClick.RemoveAllListeners();
        bannerButton.onClick.AddListener(ClickBannerAction);
        SandboxAdsManager.instance.progressManager.MarkAdAsShowed(bannerData.settings);
    }

    private void CloseBanner()
    {
        bannerContainer.gameObject.SetActive(false);
    }

    private void ExitAction()
    {
        CloseBanner();
        SandboxAdsManager.instance.progressManager.MarkAdAsClosed(bannerData.settings);
    }

    private void ClickBannerAction()
    {
        // Opens the URL first, then hides the banner and records the click, which resets the
        // progress counters.
        Application.OpenURL(bannerData.settings.url);
        CloseBanner();
        SandboxAdsManager.instance.progressManager.MarkAdAsClicked(bannerData.settings);
    }

    public class BannerData
    {
        public SandboxAdsSetting settings;
        public Sprite bannerImage;

        public BannerData(SandboxAdsSetting settings, Sprite bannerImage)
        {
            this.settings = settings;
            this.bannerImage = bannerImage;
        }
    }
}
