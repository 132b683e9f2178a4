/*
 * A slide show of scene paths that is saved as an XML file named after the sequence in its
 * directory, and can be deleted from there. Loading from a SequenceXml joins each stored path onto
 * the directory and gives every slide the same play action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace LanteMex.Anatomy
{
    public class WorkSpaceSceneSequence : SlideShow<string>
    {
        private string _Name;
        private string _directory;

        public WorkSpaceSceneSequence(string directory)
        {
            _directory = directory;
        }

        public WorkSpaceSceneSequence(SequenceXml file, string directory, Action<string> OnPlayAction)
        {
            _Name = file._Name;

            foreach (string scenePath in file._Scenes)
            {
                // Path.Combine returns scenePath unchanged when it is rooted.
                AddSceneToSequence(Path.Combine(directory,scenePath), OnPlayAction);
            }

            _directory = directory;
        }

        public void SaveSequenceToDisk()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SequenceXml));

            SequenceXml file = ToXml();

            // FileMode.Create overwrites an existing file of the same name.
            using (FileStream stream = File.Open(Path.Combine(_directory, _Name), FileMode.Create))
            {
                serializer.Serialize(stream, file);
            }
        }

        public void DeleteSequenceFromDisk()
        {
            if (File.Exists(Path.Combine(_directory, _Name)))
            {
                File.Delete(Path.Combine(_directory, _Name));
            }
        }

        private SequenceXml ToXml()
        {
            List<string> scenes = new List<string>();
            // Stores the paths as the slides hold them, which for a loaded sequence already
            // include the directory.
            foreach (string path in EnumerateSequenceElements())
            {
                scenes.Add(path);
            }
            return new SequenceXml
            {
                _Name = _Name,
                _Scenes = scenes
            };
        }

        public void AddSceneToSequence(string scenePath, Action<string> OnPlayAction)
        {
            AddElementToSlideShow(new SlideShowElement<string>() { Element = scenePath, Play = OnPlayAction });
        }

    }
}
