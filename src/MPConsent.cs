/*
 * Shows a consent prompt naming the operating-system user name that would be shown to others.
 * Accept hides the prompt, reveals the debug text and starts the connection; Deny only hides it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MPConsent : MonoBehaviour
{
    public TextMeshProUGUI MPDebug;
    public TextMeshProUGUI Info;
    public Button Accept, Deny;

    private void Start()
    {
        Accept.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            MPDebug.gameObject.SetActive(true);
            Multiplayer.instance.TryConnect();
        });
        Deny.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
        Info.text = "Connect to global multiplayer?\nYou will appear as " + System.Environment.UserName;
    }
}
