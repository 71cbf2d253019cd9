/*
 * Loads device templates for one device type and template kind from XML files in a folder under
 * the program directory. It keeps them in an observable collection and lets callers find, save and
 * delete them by TemplateName. Folder and file paths all come from GetTemplateFileDir, so loading,
 * saving and deleting share one layout.
 */
using System.Collections.Generic;
using System.IO;

namespace SharpLib
{
    public class MirevelTemplatesManager : ModuleNotifyBase
    {
        public SortableObservableCollection<MirevelDeviceModel> Models
        {
            get { return _models; }
            set { _models = value; }
        }

        public MirevelDeviceModel Current
        {
            get { return _current; }
            set { _current = value; }
        }

        private string XML_DIR_NAME = "templates";
        private SortableObservableCollection<MirevelDeviceModel> _models = null;//коллекция шаблонов, загруженная из xml
        MirevelDeviceModel _current = null;//текущий шаблон при создании устройства


        public MirevelTemplatesManager(MirevelDeviceTyp devTyp, DeviceTreeItemTyp templateTyp)
        {
            _current = null;
            _models = new SortableObservableCollection<MirevelDeviceModel>();

            string sDir = GetTemplateFileDir(devTyp, templateTyp);
            if (Directory.Exists(sDir))
            {
                // Each file is deserialized to a MirevelDeviceModel. Files that yield null are
                // skipped, and the rest get both post-processing steps before being added to
                // Models.
                string[] stArr = Directory.GetFiles(sDir, "*.xml");
                foreach (string fileName in stArr)
                {
                    MirevelDeviceModel model = (MirevelDeviceModel)Xmler.LoadSerialize(fileName, typeof(MirevelDeviceModel));
                    if (model != null)
                    {
                        model.ProcessAfterDeserialize();
                        model.ProcessAfterDeserializeTemplate();
                        _models.Add(model);
                    }
                }
            }

        }

        string GetTemplateFileDir(MirevelDeviceTyp devTyp, DeviceTreeItemTyp templateTyp)
        {
            string templTypDesc = "";
            // Only four template kinds map to a folder. Any other kind returns "", and since
            // Directory.Exists("") is false the constructor then loads nothing.
            switch (templateTyp)
            {
                case DeviceTreeItemTyp.Sti: { templTypDesc = "sti"; break; }
                case DeviceTreeItemTyp.Razdel: { templTypDesc = "razdel"; break; }
                case DeviceTreeItemTyp.Rcd: { templTypDesc = "rcd"; break; }
                case DeviceTreeItemTyp.Module: { templTypDesc = "module"; break; }
                default:
                    return "";
            }
            string devTypDesc = MirevelDevices.GetDesc(devTyp);

            // Example: kind Rcd gives Program.DirName\templates\<device description>\rcd.
            return Program.DirName + "\\" + XML_DIR_NAME + "\\" + devTypDesc + "\\" + templTypDesc;
        }

        string GetTemplateFileName(MirevelDeviceModel model)
        {
            string filePath = GetTemplateFileDir(model.Typ, model.TemplateTyp);
            // Example: TemplateName "A" in the rcd folder gives ...\rcd\A.xml. The name is used
            // as-is.
            string fileName = filePath + "\\" + model.TemplateName + ".xml";
            return fileName;
        }

        public MirevelDeviceModel Search(string templateName)
        {
            // Returns the first model whose name matches exactly, case-sensitive, or null if none
            // does.
            foreach (MirevelDeviceModel model in _models)
                if (model.TemplateName == templateName)
                    return model;
            return null;
        }

        public void Save(MirevelDeviceModel model)
        {
            if (model == null)
                return;

            string filePath = GetTemplateFileDir(model.Typ, model.TemplateTyp);
            if (!Directory.Exists(filePath))
                Directory.CreateDirectory(filePath);

            string fileName = GetTemplateFileName(model);

            if (File.Exists(fileName))
            {
                // Only the answer No cancels; any other answer overwrites the file.
                if (WindowMessageBox.ShowQuestion("Шаблон '" + model.TemplateName + "' уже существует, перезаписать?") == System.Windows.MessageBoxResult.No)
                    return;
            }

            // Only the file is written, and Models is not changed, so a new template is not
            // searchable until it is loaded again.
            Xmler.SaveSerialize(fileName, model);
        }

        public bool Delete(string templateName)
        {
            MirevelDeviceModel model = Search(templateName);
            if (model != null)
            {
                // The model is removed from Models before its file is deleted. True is returned
                // whenever the name was found.
                _models.Remove(model);
                Files.DeleteFile(GetTemplateFileName(model));
                return true;
            }
            return false;
        }

    }
}
