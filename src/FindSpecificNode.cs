/*
 * Inserts a new transfer-function control point into a linked list, keeping the list ordered by
 * each point's alpha data value. The lookup uses DICOMModuleManager's color scheme list, so the
 * list passed in must be that same list.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using UnityVolumeRendering;

public static class FindSpecificNode
{
	public static void GetClosestNode(float X_valueToCheck, float Y_valueToCheck, ref LinkedList<TFControlPoint> linkedList)
	{
		// The new point has alpha (X, Y) and a black colour at the same X.
		TFControlPoint controlPoint;
		controlPoint = new TFControlPoint();
		controlPoint.alphaPoint = new TFAlphaControlPoint(X_valueToCheck, Y_valueToCheck);
		controlPoint.colorPoint = new TFColourControlPoint(X_valueToCheck, Color.black);

		// Finds the first node whose data value is at least X. For values 0.2 and 0.5 with X =
		// 0.3, that is 0.5, so the new point goes before it.
		var nextNode = linkedList.FirstOrDefault(node => X_valueToCheck <= node.alphaPoint.dataValue);

		// If no such node is found in _ColorSchemeNodes, the point is appended after the last
		// node. For example, X = 0.9 against 0.2 and 0.5 ends up at the tail.
		if (DICOMModuleManager.Instance.DICOMColorManager._ColorSchemeNodes.Find(nextNode) != null)
			linkedList.AddBefore(DICOMModuleManager.Instance.DICOMColorManager._ColorSchemeNodes.Find(nextNode), controlPoint);
		else
			linkedList.AddAfter(DICOMModuleManager.Instance.DICOMColorManager._ColorSchemeNodes.Last, controlPoint);
	}
}
