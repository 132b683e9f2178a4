/*
 * Asset holding an array of prefabs, with helpers to add, remove, look up and test membership.
 * Each edit copies the array to a list, changes it and stores a new array, so references to the
 * old array keep their old contents.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "RTI_Functionality", menuName = "RTI/Functionalities", order = 1)]
public class RTI_Functionalities : ScriptableObject
{
    public GameObject[] prefabName;

    public void AddFunctionatity(GameObject function)
    {
        List<GameObject> tempFunctions = prefabName.ToList();
        tempFunctions.Add(function);
        prefabName = tempFunctions.ToArray();
    }

    public void RemoveFunctionatity(GameObject function)
    {
        List<GameObject> tempFunctions = prefabName.ToList();
        // List.Remove drops only the first matching entry and does nothing when the prefab is
        // absent.
        tempFunctions.Remove(function);
        prefabName = tempFunctions.ToArray();
    }

    public void RemoveFunctionatityAt(int index)
    {
        List<GameObject> tempFunctions = prefabName.ToList();
        // An index outside the array throws ArgumentOutOfRangeException.
        tempFunctions.RemoveAt(index);
        prefabName = tempFunctions.ToArray();
    }

    public GameObject GetFunctionalityAt(int index)
    {
        return prefabName[index];
    }

    public bool FunctionalityExists(GameObject function)
    {
        // Calls Equals on the argument, so function must not be null.
        foreach (GameObject check in prefabName)
            if (function.Equals(check))
                return true;
        return false;
    }
}
