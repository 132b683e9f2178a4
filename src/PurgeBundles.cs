/*
 * Binds an input action that, when performed, asks the user whether to repair the app; on yes it
 * clears the addressables cache and then quits and relaunches the executable, on no it restores
 * the canvas priority. The action is enabled and disabled along with the component, and enabling
 * also logs the LocalLow data folder path built from the company and product names.
 */
using LanteMex;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

public class PurgeBundles : MonoBehaviour
{
    public InputAction inputAction;

    private void OnEnable()
    {
        inputAction.Enable();
        Tester.Log("OPEN DEBUG CONSUL " + Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "AppData", "LocalLow", "Unity", Application.companyName + "_" + Application.productName), "white");
    }

    private void OnDisable()
    {
        inputAction.Disable();
    }

    // Start is called before the first frame update
    void Start()
    {
        // The handler is added once in Start while OnEnable and OnDisable only toggle the action,
        // so re-enabling the component does not stack handlers.
        inputAction.performed += (_) =>
        {
            PerformPurging();
        };
    }

    private void PerformPurging()
    {
        // Raises the canvas priority so the dialogue shows on top; the no branch lowers it again.
        AppManager.Instance.SwapCanvasPriority(true);
        DialogueUIManager.Instance.OpenYesNoDialogue("Do you want to repair the application? This will perform a restart ",
                                                     () =>
                                                     {
                                                         // Quit and relaunch run only in the completion
                                                         // callback, after the addressables are cleared.
                                                         AppManager.Instance._AddressablesManager.ClearAddressables(() =>
                                                         {
                                                             Application.Quit();
                                                             // The executable path is derived from the data
                                                             // folder, e.g. App_Data becomes App.exe; Replace
                                                             // changes every "_Data" in the path.
                                                             Process.Start(Application.dataPath.Replace("_Data", ".exe"));
                                                         }
                                                         );
                                                     },
                                                     () =>
                                                     {
                                                         AppManager.Instance.SwapCanvasPriority(false);
                                                     });
    }
}
