/*
 * Tree node that pairs the service model with the report configuration, either of which may be
 * null. It merges their dirty flags and saves both together, while its edit panel covers only the
 * service.
 */
using System.Windows.Forms;
using System.ServiceProcess;
using drabevan.EventRedirector.Model;
using drabevan.EventRedirector.Applet.Control;

namespace drabevan.EventRedirector.Applet.Node {
    public class ServiceNode : OptionNode {
        private ServiceModel service_;
        private ReportModel model_;
        public ServiceModel Service {
            get { return service_; }
        }
        public ReportModel Model {
            get { return model_; }
        }

        public ServiceNode(ServiceModel service, ReportModel model) {
            this.service_ = service;
            this.model_ = model;
            this.SelectedImageIndex = 0;
            this.ImageIndex = 0;
            // A null service means it is not installed; DataModified and SaveData then cover the
            // report model alone.
            if(service != null) {
                this.Text = service.ServiceName;
            } else {
                this.Text = "サービスがインストールされていません";
            }
        }

        /// <summary>
        /// service_ is passed as is, so the panel receives null when no service is installed.
        /// </summary>
        public override System.Windows.Forms.Control getEditControl() {
            return new ServiceControl(service_);
        }


        /// <summary>
        /// Reads true when either model is dirty. Setting it pushes the same value to each model
        /// present, so false clears both after a save.
        /// </summary>
        public bool DataModified {
            get {
                if(service_ != null && service_.Modified) {
                    return true;
                }
                if(model_ != null) {
                    return model_.Modified;
                }
                return false;
            }
            set {
                if(service_ != null) {
                    service_.Modified = value;
                }
                if(model_ != null) {
                    model_.Modified = value;
                }
            }
        }
        /// <summary>
        /// The service is saved before the report model, so if the service save throws, the report
        /// model is not saved.
        /// </summary>
        public void SaveData() {
            if(service_ != null) {
                service_.Save();
            }
            if(model_ != null) {
                model_.Save();
            }
        }
    }
}
