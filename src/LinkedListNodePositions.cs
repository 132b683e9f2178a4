/*
 * Converts a control point's neighbour data values (0 to 1) into X positions between -Limit and
 * Limit. At either end of the list it falls back to the limit itself.
 */
using System.Collections.Generic;

using UnityEngine;

using UnityVolumeRendering;

public static class LinkedListNodePositions
{
	/// <summary>
	/// Looks up currentNode.Value in _ColorSchemeNodes, so the neighbour comes from that list. For
	/// Limit = 2 and a previous value of 0.25, the result is 0.25 * 4 - 2 = -1. The first node
	/// returns -2.
	/// </summary>
	public static float PreviousPositionX(LinkedListNode<TFControlPoint> currentNode, float Limit)
	{
		return (DICOMModuleManager.Instance.DICOMColorManager._ColorSchemeNodes.Find(currentNode.Value).Previous != null)
			? HUScaleTransform.ReverseNormalization(DICOMModuleManager.Instance.DICOMColorManager._ColorSchemeNodes.Find(currentNode.Value).Previous.Value.alphaPoint.dataValue, -Limit, Limit)
			: -(Limit);
	}

	public static float NextPositionX(LinkedListNode<TFControlPoint> currentNode, float Limit)
	{
		return (DICOMModuleManager.Instance.DICOMColorManager._ColorSchemeNodes.Find(currentNode.Value).Next != null)
			? HUScaleTransform.ReverseNormalization(DICOMModuleManager.Instance.DICOMColorManager._ColorSchemeNodes.Find(currentNode.Value).Next.Value.alphaPoint.dataValue, -Limit, Limit)
			: Limit; //NOTICE, if next value is equal to null it is automatically at the end, just return the limit
	}
}
