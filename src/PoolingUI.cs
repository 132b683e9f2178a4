/*
 * Draws two large buttons near the top-right corner that switch the sibling Spawner to pool 0
 * ("Pain Tool") or pool 1 ("Spur Tool"), each with its inspector start count. Start fetches that
 * Spawner, so it must exist on the same object.
 */
using UnityEngine;
using LanteMex.Tools;
using LanteMex.Tools.Poolables;
using System.Collections.Generic;

public class PoolingUI : MonoBehaviour
{

    void OnGUI()
    {
        // GUI.skin can only be used inside OnGUI, so the button style is built on the first call
        // and reused afterward.
        if (myButtonStyle == null)
        {
            myButtonStyle = new GUIStyle(GUI.skin.button);
            myButtonStyle.fontSize = 50;
        }

        if (GUI.Button(new Rect(Screen.width - 400, 10, 300, 200), "Pain Tool",myButtonStyle))
        {
            MySpawner.ChangePool(0,PainStartCount);
        }
        if (GUI.Button(new Rect(Screen.width - 400, 300, 300, 200), "Spur Tool", myButtonStyle))
        {
            MySpawner.ChangePool(1, SpurStartCount);
        }
    }
    
    private GUIStyle myButtonStyle;
    public GameObject PainPrefab;
    public GameObject SpurPrefab;
    public List<PoolController> AllPools;
    private Spawner MySpawner;
    public int PainStartCount;
    public int SpurStartCount;
    public bool PainInit;
    public bool SpurInit;
    // Start is called before the first frame update
    void Start()
    {
        MySpawner = GetComponent<Spawner>();
        PainInit = true;
    }
}
