namespace ToolchainProvider.Toolchain.C {
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using Atmel.Studio.Extensibility.Toolchain;

    // Реализация <see cref="IToolchainOptionsControlProvider" />, которая предоставляет пользовательский элемент управления
    // для отображения и сохранения параметров тулчейна в свойствах проекта.
    internal class CVToolchainOptionsControlProvider : IToolchainOptionsControlProvider {
        /// Событие, которое необходимо инициировать, когда возникает возможность изменения параметров.
        public event EventHandler<EventArgs> ToolchainPropertyChanged;

        /// Настройки, которые управляют и отображаются в свойствах проекта с помощью пользовательского интерфейса.
        private readonly ToolchainOptionsControl optionsControl = new ToolchainOptionsControl();

        /// Загружает данные при создании формы свойств.
        public void Load(string projectToolchainOptionsString, IDictionary<string, string> Replacements) {
            // The Replacements dictionary is not used. The same control instance serves both Load
            // and GetToolchainOptionsToSave, so saving returns what was loaded or edited through
            // it.
            this.optionsControl.Load(projectToolchainOptionsString);
        }

        /// Метод возвращает параметры, которые должны быть сохранены как параметры инструментов.
        public string GetToolchainOptionsToSave() {
            // The returned string should use the CV/CVProjectPath layout that
            // CreateProjectToolchainOptions parses, because that string is what gets stored as the
            // toolchain settings.
            return this.optionsControl.SettingToSave();
        }

        /// Возвращает пользовательский интерфейс.
        public UserControl ToolchainOptionsControl {
            get {
                return this.optionsControl;
            }
        }
    }
}
