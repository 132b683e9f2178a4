/*
 * Builds a simulated ultrasound image from what UtilCamera renders by chaining shader passes
 * through render textures, and writes the result to FinalTextureProj. InitializeFeature creates
 * one material per shader, gives the camera a new DefaultWidth×DefaultHeight target texture, fills
 * a Perlin noise texture, and starts Blits repeating every 0.1 s after a 0.02 s delay. Each Blits
 * call takes temporary textures, runs difference, speckle, shadow, reflection-blur and two combine
 * passes, and releases all temporaries in a finally block. SimpleBlurMat is shared by several
 * passes, so SetBlurParameters has to be called before each blur blit.
 */
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LanteMex.Ultrasound {
    public class UltrasoundVisualization : MonoBehaviour
    {
        public Shader differenceShader;
        public Shader SpeckleShader;
        public Shader ShadowShader;
        public Shader Combine1Shader;
        public Shader Combine2Shader;
        public Shader RadialBlurShader;
        public Shader SimpleBlurShader;
        public Shader NoiseShader;
        public Shader SelectionsShader;
        public Shader RefBlurShader;

        public Material differenceMat;
        public Material SpeckleMat;
        public Material ShadowMat;
        public Material Combine1Mat;
        public Material Combine2Mat;
        public Material RadialBlurMat;
        public Material SimpleBlurMat;
        public Material NoiseMat;
        public Material SelectionMat;
        public Material RefBlurMat;

        public RenderTexture ReflectionsTextureProj;
        public RenderTexture SpeckleTextureProj;
        public RenderTexture ShadowTextureProj;
        public RenderTexture FinalTextureProj;
        public RenderTexture OriginalTextureProj;
        public RenderTexture TempDiffProj;
        public RenderTexture Combine1TexProj;
        public RenderTexture Combine2TexProj;
        public RenderTexture NoiseTexProj;
        public RenderTexture ClippingViewCamTex;
        public RenderTexture SelectionViewTex;

        public Camera UtilCamera;
        public RawImage NoiseImg;

        /// <summary>
        /// Copied into OrigWidth/OrigHeight at initialization, and those two set the camera target
        /// size.
        /// </summary>
        public int DefaultWidth;
        public int DefaultHeight;
        public int OrigWidth;
        public int OrigHeight;
        public float xOrg;
        public float yOrg;
        public int NoiseTexSize;
        /// <summary>
        /// Side length of the square texture used for the difference pass. The other intermediates
        /// are 256×256 or the camera target size.
        /// </summary>
        public int differenceSize = 1024;
        public float ProjSwitchInterval;
        /// <summary>
        /// Span of Perlin coordinates across the noise texture. With scale 1, x runs from xOrg to
        /// just under xOrg+1 before the random offset is added.
        /// </summary>
        public float scale = 1f;

        /// <summary>
        /// noiseTex is NoiseTexSize square, and pix is a reused buffer holding one entry per noise
        /// pixel.
        /// </summary>
        private Texture2D noiseTex;
        private Color[] pix;
        private Renderer rend;
        private int width;
        /// <summary>
        /// Captured once in InitializeFeature from the camera target. Calling CreateOrigTex later
        /// does not refresh them.
        /// </summary>
        private int height;
        private float fixedUpdateCount;
        
        public USProjView USProj;
        public bool DynamicNoise;

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null) {
            differenceMat = new Material(differenceShader);
            SpeckleMat = new Material(SpeckleShader);
            ShadowMat = new Material(ShadowShader);
            Combine1Mat = new Material(Combine1Shader);
            Combine2Mat = new Material(Combine2Shader);
            RadialBlurMat = new Material(RadialBlurShader);
            SimpleBlurMat = new Material(SimpleBlurShader);
            NoiseMat = new Material(NoiseShader);
            SelectionMat = new Material(SelectionsShader);
            RefBlurMat = new Material(RefBlurShader);
 
            // UtilCamera and rend are taken from the same GameObject.
            UtilCamera = GetComponent<Camera>();
            rend = GetComponent<Renderer>();

            OrigWidth = DefaultWidth;
            OrigHeight = DefaultHeight;

            noiseTex = new Texture2D(NoiseTexSize, NoiseTexSize);
            pix = new Color[noiseTex.width * noiseTex.height];

            // Has to come before the width/height reads below, because it creates the texture they
            // come from.
            CreateOrigTex();

            width = UtilCamera.targetTexture.width;
            height = UtilCamera.targetTexture.height;
               
            DynamicNoise = true;
            CalcNoise();

            // Invoked by method name, so renaming UpdateBlit would stop the repeat without a
            // compile error.
            InvokeRepeating("UpdateBlit", 0.02f, 0.1f);

            yield return null;
        }

        void UpdateBlit()
        {
            Blits();
        }

        private void Blits()
        {
            //get temeporary render textures
            RenderTexture temp = RenderTexture.GetTemporary(256, 256, 0);
            // Allocated at differenceSize, e.g. 1024×1024 by default, independent of the camera
            // target size.
            RenderTexture DiffSTemp = RenderTexture.GetTemporary(differenceSize, differenceSize, 0);
            RenderTexture TempSpeckle = RenderTexture.GetTemporary(256, 256);
            RenderTexture DiffTTemp = RenderTexture.GetTemporary(256, 256, 0);
            RenderTexture DiffERes = RenderTexture.GetTemporary(width, height, 0);
            RenderTexture TempShadow = RenderTexture.GetTemporary(256, 256);
            RenderTexture BlurShadow = RenderTexture.GetTemporary(256, 256);
            RenderTexture BlurDiffT = RenderTexture.GetTemporary(256, 256);
            RenderTexture Combine1Temp = RenderTexture.GetTemporary(width, height);
            RenderTexture Combine2Temp = RenderTexture.GetTemporary(width, height);
            RenderTexture FinalTemp = RenderTexture.GetTemporary(width, height);
            RenderTexture OutputTemp = RenderTexture.GetTemporary(width, height);

            try
            {
                //Blit orig to texture
                Graphics.Blit(UtilCamera.targetTexture, temp);

                //Calculate Difference and Reflections
                differenceMat.SetFloat("_Multi", 1f);    //difference texture
                // The difference pass reads the full camera target, not the 256×256 copy.
                Graphics.Blit(UtilCamera.targetTexture, DiffSTemp, differenceMat);

                //calculate noise for specle and blit orig with Speckle Nosie Shader
                Graphics.Blit(noiseTex, TempSpeckle, NoiseMat);
                // Radius 1, resolution 100, horizontal step 2 and vertical step 0, which gives a
                // horizontal-only blur of the speckle noise.
                SetBlurParameters(1, 100, 2, 0);
                Graphics.Blit(TempSpeckle, BlurDiffT, SimpleBlurMat);
                SpeckleMat.SetTexture("_NoiseTex", BlurDiffT);
                // Speckle is applied to the 256×256 copy and written out at camera target size.
                Graphics.Blit(temp, DiffERes, SpeckleMat);

                //blit orig with shraodwShader
                differenceMat.SetFloat("_Multi", 0f);    //edge texture
                Graphics.Blit(temp, DiffTTemp, differenceMat);
                Graphics.Blit(DiffTTemp, TempShadow, ShadowMat);
                // Steps of 1 in both directions, so the shadow is blurred both horizontally and
                // vertically.
                SetBlurParameters(1, 100, 1, 1);
                Graphics.Blit(TempShadow, BlurShadow, SimpleBlurMat);

                //blur Reflection texture
                Graphics.Blit(DiffSTemp, Combine1Temp, RefBlurMat);

                // The blurred reflections are combined onto the speckle result, and the blurred
                // shadow is applied in the second combine.
                Combine1Mat.SetTexture("_ReflectionTex", Combine1Temp);
                Graphics.Blit(DiffERes, Combine2Temp, Combine1Mat);
                Combine2Mat.SetTexture("_ShadowTex", BlurShadow);
                Graphics.Blit(Combine2Temp, FinalTemp, Combine2Mat);
                // Set after the last Combine2Mat blit, so the selection texture takes effect on
                // the following Blits call.
                Combine2Mat.SetTexture("_SelectionTex", SelectionViewTex);
                 
                Graphics.Blit(FinalTemp, OutputTemp);
                // The final image reaches FinalTextureProj through OutputTemp.
                Graphics.Blit(OutputTemp, FinalTextureProj);
                
            }
            finally
            {
                //release
                RenderTexture.ReleaseTemporary(temp);
                // Every GetTemporary above has exactly one matching release here, and the finally
                // block runs even if a blit throws.
                RenderTexture.ReleaseTemporary(DiffSTemp);
                RenderTexture.ReleaseTemporary(TempSpeckle);
                RenderTexture.ReleaseTemporary(DiffTTemp);
                RenderTexture.ReleaseTemporary(DiffERes);  
                RenderTexture.ReleaseTemporary(TempShadow);
                RenderTexture.ReleaseTemporary(BlurShadow);
                RenderTexture.ReleaseTemporary(BlurDiffT);
                RenderTexture.ReleaseTemporary(Combine1Temp);
                RenderTexture.ReleaseTemporary(Combine2Temp);
                RenderTexture.ReleaseTemporary(FinalTemp);
                RenderTexture.ReleaseTemporary(OutputTemp);
            }
        }

        /// <summary>
        /// Writes the radius, resolution, hstep and vstep shader properties of the shared blur
        /// material.
        /// </summary>
        private void SetBlurParameters(float radius, float resolution, float hstep, float vstep)
        {
            SimpleBlurMat.SetFloat("radius", radius);
            SimpleBlurMat.SetFloat("resolution", resolution);
            SimpleBlurMat.SetFloat("hstep", hstep);
            SimpleBlurMat.SetFloat("vstep", vstep);
        }

        [ContextMenu("Create Noise Texture")]
        public void CalcNoise()
        {
            for (int y = 0; y < noiseTex.height; y++)
            {
                for (int x = 0; x < noiseTex.width; x++)
                {
                    // Each pixel adds its own random offset of 0 to 50 per axis. Because this
                    // dwarfs the scale-wide span, neighbouring pixels sample unrelated Perlin
                    // points and every call produces new noise.
                    Vector2 Offset = new Vector2(UnityEngine.Random.Range(0f, 50f), UnityEngine.Random.Range(0f, 50f));

                    float xCoord = xOrg + (float)x / noiseTex.width * scale + Offset.x;
                    float yCoord = yOrg + (float)y / noiseTex.height * scale + Offset.y;

                    // The clamp keeps the sample within 0 to 1 even if PerlinNoise returns
                    // slightly outside that range.
                    float sample = Mathf.Clamp(Mathf.PerlinNoise(xCoord, yCoord), 0, 1f);
                    // Row-major index. For example, on a 64-wide texture, x=3 and y=2 map to
                    // 2*64+3=131.
                    pix[y * noiseTex.width + x] = new Color(sample, sample, sample);
                }
            }

            noiseTex.SetPixels(pix);
            noiseTex.Apply();
            // Horizontal step 10 and vertical step 0 give a wide horizontal-only blur of the
            // noise.
            SetBlurParameters(1, 100, 10, 0);
            RenderTexture tmp = RenderTexture.GetTemporary(128,128);
            try
            {
                Graphics.Blit(noiseTex, tmp, SimpleBlurMat);
                // Blits replaces this _NoiseTex on every run with its own blurred noise.
                SpeckleMat.SetTexture("_NoiseTex", tmp);
            }
            finally
            {
                RenderTexture.ReleaseTemporary(tmp);
            }

        }

        [ContextMenu("Create Origin Texture")]
        public void CreateOrigTex()
        {
            // A new target is created on each call. The cached width and height are only read
            // afterwards, in InitializeFeature.
            UtilCamera.targetTexture = new RenderTexture(OrigWidth, OrigHeight, 0);
        }

        public delegate void USProjView();
     
    }

}
