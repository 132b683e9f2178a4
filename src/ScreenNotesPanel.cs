using UnityEngine;

    /// <summary>
    /// Adds no behaviour beyond PanelBase; Start and Update are empty.
    /// </summary>
    public class ScreenNotesPanel : PanelBase
    {

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
