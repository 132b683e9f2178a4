/*
 * Asset that describes which tools each app module offers for a product type. Each module entry
 * lists ToolData (a tool type plus its prefab), and GetAvailableTools turns those types into Tool
 * objects from a fixed lookup table, dropping any type not in it.
 */
using LanteMex;
using LanteMex.Tools;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[CreateAssetMenu (fileName = "ToolProfile", menuName = "Tools/ Create new Tools Profile")]
public class ToolsProfile : ScriptableObject
{
    public ProductType ProductType;
    public ToolSettings ToolSettings;
    public ModuleToolData GetModule(AppModule module)
    {
        // List.Find returns the first match, or null when the module has no entry.
        return ModuleTools.Find(x => x.AppModule == module);
    }
    public List<ModuleToolData> ModuleTools = new List<ModuleToolData>();
}

[System.Serializable]
public class ModuleToolData
{
    public AppModule AppModule;
    
    /// <summary>
    /// Each ModuleToolData builds its own table, so repeated entries of one ToolType in ToolsData
    /// map to the same Tool object.
    /// </summary>
    private Dictionary<ToolType, Tool> _toolMappings = new Dictionary<ToolType, Tool>()
    {
        { ToolType.Growth,  new Growth() },
        { ToolType.Spur,  new Spur() },
        { ToolType.Pain,  new Pain() },
        { ToolType.Dissolve,  new Dissolve() },
        { ToolType.Paint,  new Paint() },
        { ToolType.Explode,  new Explode() },
        { ToolType.Notes,  new Notes() },
        { ToolType.Video,  new Record() },
        { ToolType.Screenshot,  new Screenshot() },
        { ToolType.Web,  new Web() },
        { ToolType.Pin,  new Pin() },
        { ToolType.Distance,  new Distance() },
    };

    public List<ToolData> ToolsData = new List<ToolData>();
    /// <summary>
    /// The result follows the order of ToolsData. Example: [Pin, Notes, Pin] yields three entries
    /// whose first and last are the same Pin object.
    /// </summary>
    public List<Tool> GetAvailableTools()
    {
        var values =ToolsData.Select(obj =>
        {
            if (!_toolMappings.ContainsKey(obj.ToolType))
            {
                return null;
            }
            return _toolMappings[obj.ToolType];
        }).Where(value => value != null).ToList();
        return values;
    }
}

[System.Serializable]
public class ToolData
{
    public ToolType ToolType;
    public GameObject ToolPrefab;
}
