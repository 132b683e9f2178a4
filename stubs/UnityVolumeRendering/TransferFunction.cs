// Stand-in for the volume-rendering package's 1D transfer function: colour and alpha control points over the
// normalised data range 0..1, the lookup texture computed from them, and their saving and loading as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace UnityVolumeRendering
{
    [Serializable]
    public struct TFColourControlPoint
    {
        public float dataValue;
        public Color colourValue;

        public TFColourControlPoint(float dataValue, Color colourValue)
        {
            this.dataValue = dataValue;
            this.colourValue = colourValue;
        }
    }

    [Serializable]
    public struct TFAlphaControlPoint
    {
        public float dataValue;
        public float alphaValue;

        public TFAlphaControlPoint(float dataValue, float alphaValue)
        {
            this.dataValue = dataValue;
            this.alphaValue = alphaValue;
        }
    }

    // One node of the editor: an alpha point and a colour point at the same data value. Compared by value.
    [Serializable]
    public struct TFControlPoint
    {
        public TFAlphaControlPoint alphaPoint;
        public TFColourControlPoint colorPoint;

        public TFControlPoint(TFAlphaControlPoint alphaPoint, TFColourControlPoint colorPoint)
        {
            this.alphaPoint = alphaPoint;
            this.colorPoint = colorPoint;
        }
    }

    public class DICOMTransferFunction
    {
        private const int TextureWidth = 512;

        public LinkedList<TFControlPoint> _ColorAlphaPair = new LinkedList<TFControlPoint>();
        private Texture2D _texture;

        // Texel i holds the colour and alpha at data value i / 511, each interpolated linearly between the
        // control points around it (held flat beyond the first and last point).
        public void GenerateTexture()
        {
            List<TFColourControlPoint> colours = _ColorAlphaPair.Select(p => p.colorPoint).OrderBy(p => p.dataValue).ToList();
            List<TFAlphaControlPoint> alphas = _ColorAlphaPair.Select(p => p.alphaPoint).OrderBy(p => p.dataValue).ToList();
            Color[] pixels = new Color[TextureWidth];
            for (int i = 0; i < TextureWidth; i++)
            {
                pixels[i] = Sample(colours, alphas, i / (float)(TextureWidth - 1));
            }
            if (_texture == null)
            {
                _texture = new Texture2D(TextureWidth, 1, TextureFormat.RGBAFloat, false) { wrapMode = TextureWrapMode.Clamp };
            }
            _texture.SetPixels(pixels);
            _texture.Apply();
        }

        // The texture is recomputed from the current points on every call, so it never lags behind an edit.
        public Texture2D GetTexture(Action onComplete = null)
        {
            GenerateTexture();
            onComplete?.Invoke();
            return _texture;
        }

        public void SetTexture(Texture2D texture)
        {
            _texture = texture;
        }

        internal static Color Sample(List<TFColourControlPoint> colours, List<TFAlphaControlPoint> alphas, float x)
        {
            int c = colours.FindIndex(p => p.dataValue >= x), a = alphas.FindIndex(p => p.dataValue >= x);
            Color colour = colours.Count == 0 ? Color.black
                : c < 0 ? colours[colours.Count - 1].colourValue
                : c == 0 ? colours[0].colourValue
                : Color.Lerp(colours[c - 1].colourValue, colours[c].colourValue, Fraction(colours[c - 1].dataValue, colours[c].dataValue, x));
            colour.a = alphas.Count == 0 ? 0f
                : a < 0 ? alphas[alphas.Count - 1].alphaValue
                : a == 0 ? alphas[0].alphaValue
                : Mathf.Lerp(alphas[a - 1].alphaValue, alphas[a].alphaValue, Fraction(alphas[a - 1].dataValue, alphas[a].dataValue, x));
            return colour;
        }

        private static float Fraction(float from, float to, float x) => to > from ? (x - from) / (to - from) : 1f;
    }

    // Transfer-function files hold JsonUtility JSON of TF1DSerialisationData:
    // {"version":1,"colourPoints":[{"dataValue":0.0,"colourValue":{"r":0.0,"g":0.0,"b":0.0,"a":1.0}},...],
    //  "alphaPoints":[{"dataValue":0.0,"alphaValue":0.0},...]}
    public static class TransferFunctionDatabase
    {
        [Serializable]
        public class TF1DSerialisationData
        {
            public int version = 1;
            public List<TFColourControlPoint> colourPoints = new List<TFColourControlPoint>();
            public List<TFAlphaControlPoint> alphaPoints = new List<TFAlphaControlPoint>();
        }

        // Black and transparent at 0 to white and opaque at 1.
        public static DICOMTransferFunction CreateTransferFunction()
        {
            DICOMTransferFunction tf = new DICOMTransferFunction();
            tf._ColorAlphaPair.AddLast(new TFControlPoint(new TFAlphaControlPoint(0, 0), new TFColourControlPoint(0, Color.black)));
            tf._ColorAlphaPair.AddLast(new TFControlPoint(new TFAlphaControlPoint(1, 1), new TFColourControlPoint(1, Color.white)));
            return tf;
        }

        public static DICOMTransferFunction LoadTransferFunction(string filePath) =>
            DeserializeTransferFunction(JsonUtility.FromJson<TF1DSerialisationData>(File.ReadAllText(filePath)));

        public static void SaveTransferFunction(DICOMTransferFunction transferFunction, string filePath, Action onComplete = null)
        {
            File.WriteAllText(filePath, JsonUtility.ToJson(SerializeTransferFunction(transferFunction), true));
            onComplete?.Invoke();
        }

        public static TF1DSerialisationData SerializeTransferFunction(DICOMTransferFunction transferFunction) => new TF1DSerialisationData
        {
            colourPoints = transferFunction._ColorAlphaPair.Select(p => p.colorPoint).ToList(),
            alphaPoints = transferFunction._ColorAlphaPair.Select(p => p.alphaPoint).ToList(),
        };

        // Colour and alpha points at the same data values pair up in order. Otherwise every data value of
        // either list becomes a node, with the colour and alpha the function has there.
        public static DICOMTransferFunction DeserializeTransferFunction(TF1DSerialisationData data)
        {
            DICOMTransferFunction tf = new DICOMTransferFunction();
            List<TFColourControlPoint> colours = data.colourPoints;
            List<TFAlphaControlPoint> alphas = data.alphaPoints;
            if (colours.Select(p => p.dataValue).SequenceEqual(alphas.Select(p => p.dataValue)))
            {
                for (int i = 0; i < colours.Count; i++)
                {
                    tf._ColorAlphaPair.AddLast(new TFControlPoint(alphas[i], colours[i]));
                }
                return tf;
            }
            colours = colours.OrderBy(p => p.dataValue).ToList();
            alphas = alphas.OrderBy(p => p.dataValue).ToList();
            foreach (float x in colours.Select(p => p.dataValue).Concat(alphas.Select(p => p.dataValue)).Distinct().OrderBy(x => x))
            {
                Color c = DICOMTransferFunction.Sample(colours, alphas, x);
                tf._ColorAlphaPair.AddLast(new TFControlPoint(new TFAlphaControlPoint(x, c.a), new TFColourControlPoint(x, new Color(c.r, c.g, c.b))));
            }
            return tf;
        }
    }
}
