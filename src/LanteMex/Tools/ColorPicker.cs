using UnityEngine;
using UnityEngine.UI;

namespace LanteMex.Tools
{
    /// <summary>
    /// Hue, saturation and brightness are held on a 0..TextureWidth scale and divided by
    /// TextureWidth before HSVToRGB. With a width of 360, a SatValue of 180 gives saturation 0.5.
    /// </summary>
    public class ColorPicker : MonoBehaviour
    {

        /// <summary>
        /// A base colorPicker system that will help with making a sliders, and select the correct colors 
        /// </summary>
        private static Color32[] AllColors;
        /// <summary>
        /// These are static, so the width and height are shared by every picker, and each
        /// Initialize call sets them again.
        /// </summary>
        private static int TextureWidth; //number of colors
        private static int TextureHeight;

        Texture2D Huetexture; // the texture the store the hue
        Texture2D SatTexture; // the texture the store the saturation
        Texture2D BrightTexture; // the texture the store the brightness

        [SerializeField] private Image CurrentColorImg; // the main color output image
        public RawImage Hueimg; // the hue slider that will be used for generating the color
        public RawImage SatImg; // the Saturation slider that will be used for generating the color
        public RawImage BrightImg; // the Brightness slider that will be used for generating the color

        public float HueValue;
        public float SatValue;
        public float BrightValue;

        public Color CurrentColor;

        void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// This runs after Awake, so the textures created in Initialize already exist here.
        /// </summary>
        void Start()
        {
            GenerateHueTexture();
            GenerateSatTexture();
            GenerateBrightTexture();
        }

        /// <summary>
        /// sets the Initial values
        /// </summary>
        public void Initialize()
        {
            TextureWidth = 360;
            TextureHeight = 30;

            HueValue = 0;
            // 360 / 360 = 1, so the picker starts at full saturation and brightness with hue 0,
            // which is red.
            SatValue = 360;
            BrightValue = 360;

            //init the texture
            Huetexture = new Texture2D(TextureWidth, TextureHeight, TextureFormat.ARGB32, false);
            SatTexture = new Texture2D(TextureWidth, TextureHeight, TextureFormat.ARGB32, false);
            BrightTexture = new Texture2D(TextureWidth, TextureHeight, TextureFormat.ARGB32, false);

            CurrentColor = Color.HSVToRGB(HueValue / TextureWidth, SatValue / TextureWidth, BrightValue / TextureWidth);

            CurrentColorImg.color = CurrentColor;
        }

        //used outside the script so it set the color of the slider and outputs it accordingly
        public void SetColorExternal(Color externalColor)
        {
            Color.RGBToHSV(externalColor, out float h, out float s, out float v);

            HueValue = h * TextureWidth;
            SatValue = s * TextureWidth;
            BrightValue = v * TextureWidth;

            Hueimg.gameObject.GetComponent<Slider>().value = HueValue;
            SatImg.gameObject.GetComponent<Slider>().value = SatValue;
            BrightImg.gameObject.GetComponent<Slider>().value = BrightValue;

            RefreshColor();
        }

        //create and assigen the Hue Texture
        public void GenerateHueTexture()
        {
            // The hue strip depends only on the width, so it is built once in Start and is not
            // redrawn by RefreshColor.
            for (int i = 0; i < TextureWidth; i++)
            {
                Color tempColor = Color.HSVToRGB(((float)i / TextureWidth), 1, 1);

                // Each column is a single colour repeated down all the rows.
                for (int j = 0; j < TextureHeight; j++)
                {
                    Huetexture.SetPixel(i, j, tempColor);
                }
            }

            Huetexture.Apply();
            Hueimg.texture = Huetexture;
        }
        //create and assigen the Sat Texture
        public void GenerateSatTexture()
        {
            for (int i = 0; i < TextureWidth; i++)
            {
                // The strip is drawn at the current hue and brightness, so it has to be redrawn
                // whenever either of them changes.
                Color tempColor = Color.HSVToRGB(((float)HueValue / TextureWidth), ((float)i / TextureWidth), BrightValue / TextureWidth);

                for (int j = 0; j < TextureHeight; j++)
                {
                    SatTexture.SetPixel(i, j, tempColor);
                }
            }

            SatTexture.Apply();
            SatImg.texture = SatTexture;
        }
        //create and assigen the bright texture
        public void GenerateBrightTexture()
        {

            for (int i = 0; i < TextureWidth; i++)
            {
                Color tempColor = Color.HSVToRGB(((float)HueValue / TextureWidth), ((float)SatValue / TextureWidth), ((float)i / TextureWidth));

                for (int j = 0; j < TextureHeight; j++)
                {
                    BrightTexture.SetPixel(i, j, tempColor);
                }
            }

            BrightTexture.Apply();
            BrightImg.texture = BrightTexture;
        }

        /// <summary>
        /// Redraws the saturation and brightness strips for the current values, then updates the
        /// output colour.
        /// </summary>
        public void RefreshColor()
        {
            GenerateSatTexture();
            GenerateBrightTexture();

            CurrentColor = Color.HSVToRGB(((float)HueValue / TextureWidth), ((float)SatValue / TextureWidth), ((float)BrightValue / TextureWidth));
            CurrentColorImg.color = CurrentColor;
        }

    }


}
