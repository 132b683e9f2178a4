/*
 * Serializable record of one function entry: its ID, icon IDs, label, item type, status and
 * priority.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using LanteMex.Scheduling.Coroutines;
using LanteMex.UI;

[Serializable]
public class FunctionData
{
    public string _FunctionID;
    public string _IconID;
    public string _SecondaryIconID;
    public string _Label;
    public ItemType _ItemType;
    public ItemStatus _FunctionStatus;
    public ItemPriority _FunctionPriority;
}
