/*
 * Builds the anatomy diagram panel's labels and buttons, keeps them translated, and reads the
 * title aloud. InitializeFeature first takes the panel from ModelUIManager. It then asks
 * AppUIManager for title, secondary-title and description labels and a voice button, plus a back
 * button on phones and a header and exit button in VR. The label callbacks subscribe
 * SetPrimaryLanguage and SetSecondaryLanguage to LanguagesController. Those handlers fill the
 * texts from translation ids built from id. The voice button goes through ReadText, which points
 * at ReadTTS on non-web builds. DestroyFeature undoes the singleton, the speech object and both
 * subscriptions.
 */
using Languages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class TreeDiagramUIManager : LanteMex.Scheduling.Coroutines.IFeature
    {
        /// <summary>
        /// Lazily created singleton; DestroyFeature sets this back to null, so the next Instance
        /// access builds a fresh manager.
        /// </summary>
        private static TreeDiagramUIManager _instance;
        public static TreeDiagramUIManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TreeDiagramUIManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Panel whose rects anchor every element created in InitializeFeature and whose text
        /// fields the language handlers write.
        /// </summary>
        private DiagramPanel _diagrampanel;
        /// <summary>
        /// Speech player instantiated only on non-web builds; it stays null on web.
        /// </summary>
        private LeastSquares.Overtone.TTSPlayer _TTSSpeaker;
        /// <summary>
        /// Suffix for translation ids: SetPrimaryLanguage and SetSecondaryLanguage prefix it with
        /// "N" for the title and "D" for the description. For example, id "12" gives "N12" and
        /// "D12". The handlers read it through ModelUIManager.s_Instance.TreeDiagramUIManager.
        /// </summary>
        public String id = "";
        /// <summary>
        /// Collects each label and button info object created in InitializeFeature: three
        /// description texts, the voice button and, on phones, the back button. This class only
        /// appends to it, and DestroyFeature does not clear it.
        /// </summary>
        public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();
        /// <summary>
        /// Extra labels re-translated by SetPrimaryLanguage from each entry's _TextId. Null
        /// entries, or entries with a null label, are skipped. DestroyFeature clears the list.
        /// </summary>
        public List<TranslatedText> _translateDiagramTexts = new List<TranslatedText>();

        /// <summary>
        /// Target of the voice button's click. It is assigned only in InitializeFeature on non-web
        /// builds, and the click uses ?.Invoke, so a click does nothing while it is unset.
        /// </summary>
        public System.Action<string, MenuButtonInfo> ReadText;

        /// <summary>
        /// The panel reference must be read first, because every Create call below takes its parent
        /// and placement rect from it. All setup runs before the single yield.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _diagrampanel = ModelUIManager.s_Instance._CanvasUIReferencesHolder._DiagramPanel;

            // Primary title label, created with empty text; SetPrimaryLanguage supplies the text
            // later. The callback makes it the panel's primary title, left-aligned at font size
            // 22.
            AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
                                                               _diagrampanel._PrimaryTitleRect.parent,
                                                               AppManager.Instance._UIData._BodyTextSettings,
                                                               _diagrampanel._PrimaryTitleRect,
                                                               "",
                                                               (DescriptionTextInfo descriptiontextinfo) =>
                                                               {
                                                                   _diagrampanel._PrimaryTitleText = descriptiontextinfo._LabelText;
                                                                   _diagrampanel._PrimaryTitleText.alignment = TextAnchor.MiddleLeft;
                                                                   UpdateFontForText(_diagrampanel._PrimaryTitleText);
                                                                   descriptiontextinfo._LabelText.fontSize = 22;

                                                                   // Subscribed only after _PrimaryTitleText is
                                                                   // assigned, so the handler, which writes to that
                                                                   // label, is never registered before the label
                                                                   // exists.
                                                                   LanguagesController.Instance._SetPrimaryLanguage += SetPrimaryLanguage;
                                                                   _ColoredElements.Add(descriptiontextinfo);
                                                               });


            // Secondary title label at font size 16; its callback registers SetSecondaryLanguage
            // once the label is stored.
            AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
                                                                _diagrampanel._SecondaryTitleRect.parent,
                                                                AppManager.Instance._UIData._BodyTextSettings,
                                                                _diagrampanel._SecondaryTitleRect,
                                                                "",
                                                                (DescriptionTextInfo descriptiontextinfo) =>
                                                                {
                                                                    _diagrampanel._SecondaryTitleText = descriptiontextinfo._LabelText;
                                                                    UpdateFontForText(_diagrampanel._SecondaryTitleText);

                                                                    descriptiontextinfo._LabelText.fontSize = 16;

                                                                    LanguagesController.Instance._SetSecondaryLanguage += SetSecondaryLanguage;
                                                                    _ColoredElements.Add(descriptiontextinfo);
                                                                }, true);



            // Description label. Its text comes from SetPrimaryLanguage through the "D" id, so no
            // extra subscription is needed here.
            AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
                                                                  _diagrampanel._DescriptionTextRect.parent,
                                                                  AppManager.Instance._UIData._BodyTextSettings,
                                                                  _diagrampanel._DescriptionTextRect,
                                                                  "",
                                                                  (DescriptionTextInfo descriptiontextinfo) =>
                                                                  {
                                                                      _diagrampanel._DescriptionText = descriptiontextinfo._LabelText;
                                                                      _diagrampanel._DescriptionText.fontSize = 15;
                                                                      UpdateFontForText(_diagrampanel._DescriptionText);
                                                                      _ColoredElements.Add(descriptiontextinfo);
                                                                      // A vertical ContentSizeFitter with PreferredSize
                                                                      // makes the label's height follow the length of its
                                                                      // text.
                                                                      descriptiontextinfo.gameObject.AddComponent<UnityEngine.UI.ContentSizeFitter>().verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;
                                                                  });


            // Voice button; its own click action is empty, and the real handler is attached in the
            // callback.
            AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab,
                                                            _diagrampanel._VoiceRect.parent,
                                                            "I0091", "",
                                                            ItemStatus.CloseSoon,
                                                            () => { },
                                                            _diagrampanel._VoiceRect,
                                                            (MenuButtonInfo buttoninfo) =>
                                                            {
                                                                // Reads _PrimaryTitleText.text at click time, so it
                                                                // speaks whichever title is current. It passes
                                                                // buttoninfo so ReadTTS can disable and re-enable
                                                                // this same button.
                                                                buttoninfo._Button.onClick.AddListener(() => ReadText?.Invoke(_diagrampanel._PrimaryTitleText.text, buttoninfo));
                                                                _ColoredElements.Add(buttoninfo);
                                                            });

            // Phone-only back button: it shows the diagram background and the main menu and hides
            // the description panel.
            if (AppManager.Instance._IsPhone)
            {
                AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab,
                                                                _diagrampanel._BackToDiagramRect.parent,
                                                                "I0005", "",
                                                                ItemStatus.CloseSoon,
                                                                () =>
                                                                {
                                                                    CanvasUIReferencesHolder.s_Instance._DiagramPanel._DiagramPanelBackground.SetActive(true);
                                                                    CanvasUIReferencesHolder.s_Instance._MainMenuPanel.SetPanelActive(true, false);
                                                                    CanvasUIReferencesHolder.s_Instance._DiagramPanel._DescriptionPanel.SetActive(false);
                                                                },
                                                                _diagrampanel._BackToDiagramRect,
                                                                (MenuButtonInfo buttonInfo) =>
                                                                {
                                                                    _ColoredElements.Add(buttonInfo);
                                                                });
            }
            // VR-only header and exit button. The exit button turns off the diagram toggle in the
            // left panel, closes the diagram panel and opens the main menu.
            if (AppManager.Instance._IsVR)
            {
                AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab,
                                                                _diagrampanel._Header.parent,
                                                                "Diagram",
                                                                AppManager.Instance._UIData._HeaderTextSettings,
                                                                _diagrampanel._Header,
                                                                 "MM213");

                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                                               _diagrampanel._VrExitButtonPosition.parent,
                                               "I0005", "",
                                               ItemStatus.CloseSoon,
                                               () =>
                                               {
                                                   AnatomyModuleManager.Instance.ModelUIManager._LeftPanelToggles[FunctionsIds.Diagram.ToString()].isOn = false;
                                                   CanvasUIReferencesHolder.s_Instance._DiagramPanel.ClosePanel(false);
                                                   CanvasUIReferencesHolder.s_Instance._MainMenuPanel.OpenPanel(false);
                                               },
                                               _diagrampanel._VrExitButtonPosition);

                // Unity's object truth test skips the rescale when the content transform is
                // unassigned or destroyed; otherwise the content is scaled to 0.38 and anchored at
                // the origin.
                if (_diagrampanel._ContentOfDiagram)
                {
                    _diagrampanel._ContentOfDiagram.localScale = Vector3.one * .38f;
                    _diagrampanel._ContentOfDiagram.anchoredPosition = new Vector2(0, 0);
                }
            }

            // Speech is set up only off web. DestroyFeature checks the same _IsWeb flag before
            // destroying the player.
            if (!AppManager.Instance._IsWeb)
            {
                _TTSSpeaker = UnityEngine.Object.Instantiate(AppManager.Instance._CurrentProductComponents._TTSPrefab).GetComponent<LeastSquares.Overtone.TTSPlayer>();
                ReadText = ReadTTS;
            }

            // On phones the description panel starts hidden; the back button hides it the same
            // way.
            if (AppManager.Instance._IsPhone)
            {
                CanvasUIReferencesHolder.s_Instance._DiagramPanel._DescriptionPanel.SetActive(false);
            }


            yield return null;
        }



        private void UpdateFontForText(UnityEngine.UI.Text text)
        {

        }

        /// <summary>
        /// Disables the button, awaits speech, then waits the clip's length converted to
        /// milliseconds before re-enabling it. For example, a 3.2 s clip gives Task.Delay(3200);
        /// the cast truncates, so 2.4997 s gives 2499. A null text is spoken as an empty string.
        /// </summary>
        public async void ReadTTS(string textToRead, MenuButtonInfo buttonInfo)
        {
            buttonInfo._Button.interactable = false;
            await _TTSSpeaker.Speak(textToRead ?? String.Empty);
            AudioClip audioClip = _TTSSpeaker.source.clip;
            await Task.Delay((Int32)(1000f * audioClip.length));
            buttonInfo._Button.interactable = true;

        }

        /// <summary>
        /// Writes the title from the "N" id and the description from the "D" id in the primary
        /// language. It then re-translates every usable entry of _translateDiagramTexts.
        /// </summary>
        public void SetPrimaryLanguage()
        {
            _diagrampanel._PrimaryTitleText.text = LanguagesController.Instance.ReturnTranslationofId("N" + ModelUIManager.s_Instance.TreeDiagramUIManager.id); ;
            ModelUIManager.s_Instance._CanvasUIReferencesHolder._DiagramPanel._DescriptionText.text = LanguagesController.Instance.ReturnTranslationofId("D" + ModelUIManager.s_Instance.TreeDiagramUIManager.id); ;
            UpdateFontForText(_diagrampanel._PrimaryTitleText);


            foreach (TranslatedText current_textToTranslate in _translateDiagramTexts)
            {
                if (current_textToTranslate != null && current_textToTranslate._LabelText != null)
                {
                    current_textToTranslate._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(current_textToTranslate._TextId); ;
                }
            }
        }

        /// <summary>
        /// Only the secondary title follows the secondary language, which is passed explicitly as
        /// _SelectedSecondaryLanguage. The description has no secondary version.
        /// </summary>
        public void SetSecondaryLanguage()
        {
            _diagrampanel._SecondaryTitleText.text = LanguagesController.Instance.ReturnTranslationofId("N" + ModelUIManager.s_Instance.TreeDiagramUIManager.id, LanguagesController.Instance._SelectedSecondaryLanguage);
            UpdateFontForText(_diagrampanel._SecondaryTitleText);
        }

        /// <summary>
        /// Clears the singleton first, so later Instance calls build a new manager. This object
        /// keeps its event subscriptions until the two removals below.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _instance = null;
            _translateDiagramTexts.Clear();

            if (_TTSSpeaker != null && !AppManager.Instance._IsWeb)
            {
                UnityEngine.Object.Destroy(_TTSSpeaker.gameObject);
                _TTSSpeaker = null;
            }

            // The method groups bound to this instance match the ones added in InitializeFeature's
            // callbacks, so these removals detach exactly those handlers.
            LanguagesController.Instance._SetPrimaryLanguage -= SetPrimaryLanguage;
            LanguagesController.Instance._SetSecondaryLanguage -= SetSecondaryLanguage;

            yield return null;
        }
    }
}
