/*
 * Editor-created asset pairing a product id with the app modules it includes.
 */
using LanteMex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "ProductProfile", menuName = "App/ProductProfile", order = 2)]
public class ProductProfile : ScriptableObject
{
    public string _Id;
    public List<AppModule> _ProductModules;
}
