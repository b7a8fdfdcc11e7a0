using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Scripting;
using EOSPKILib;

namespace CARMAContextMenuHandler
{
    partial class PKITreeHandler
    {
        PKIClass EosPKI;
        public bool bIsDemoMode;
        public int iShowErrorMessagesOnCertificateListing = -1;
        private int iProfileType = -1;

        public PKITreeHandler(PKIClass EosPKI, int iProfileType)
        {
            this.EosPKI = EosPKI;
            this.iProfileType = iProfileType;
        }

        public PKITreeHandler(PKIClass EosPKI)
        {
            this.EosPKI = EosPKI;
        }

        /// <summary>
        /// Разделяет полный адрес хранилища на параметры: Тип расположения, название папки и имя хранилища
        /// </summary>
        /// <param name="strFullStoreAddress">Полный адрес хранилища (как он записан в профиле/отображается в дереве хранилищ)</param>
        /// <param name="strStoreLocation">Тип расположения хранилища</param>
        /// <param name="strStoreAddress">Адрес, по которому можно найти хранилище</param>
        /// <param name="strStoreName">Имя хранилища</param>
        public void GetStoreParameters(string strFullStoreAddress, out string strStoreLocation, out string strStoreAddress, out string strStoreName)
        {
            strStoreLocation = "";
            strStoreAddress = "";
            strStoreName = "";

            // Определяет тип пути к хранилищу (SSCU/SSLM/SSS/REMOTE)
            if (strFullStoreAddress != "")
            {
                // The location is everything before the first colon; with no colon it is the
                // current user's "sscu", and address and name start at index 0.
                int iColon = strFullStoreAddress.IndexOf(":");
                strStoreLocation = iColon != -1 ? strFullStoreAddress.Substring(0, iColon) : "sscu";

                // The comparison is case-sensitive, so only lower-case "remote" takes the remote
                // branch.
                if (strStoreLocation != "remote")
                {
                    if (strFullStoreAddress.IndexOf("\\") != -1)
                    {
                        // For "sslm:host\dir\My" this gives location "sslm", address "host\dir"
                        // (between the colon and the last backslash) and name "My".
                        strStoreAddress = strFullStoreAddress.Substring(iColon + 1, strFullStoreAddress.LastIndexOf(@"\") - iColon - 1);

                        strStoreName = strFullStoreAddress.Substring(strFullStoreAddress.LastIndexOf(@"\") + 1, strFullStoreAddress.Length - strFullStoreAddress.LastIndexOf(@"\") - 1);
                    }
                    else
                    {
                        // For "sscu:My" or "My" this gives name "My" with an empty address.
                        strStoreName = strFullStoreAddress.Substring(iColon + 1, strFullStoreAddress.Length - iColon - 1);
                    }
                }
                else
                {
                    // Remote stores keep everything after "remote:" as the address and have no
                    // store name.
                    strStoreAddress = strFullStoreAddress.Substring(strStoreLocation.Length + 1, strFullStoreAddress.Length - strStoreLocation.Length - 1);
                }
            }
            else
            {
                // An empty address means the current user's default store: location "sscu", name
                // "My".
                strStoreAddress = "";
                strStoreLocation = "sscu";
                strStoreName = "My";
            }
        }


        /// <summary>
        /// Requires at least one address; index 0 becomes the main store and the rest go into
        /// "AdditionalStores" with a "Count" entry and keys "AdditionalStore1".."AdditionalStoreN".
        /// </summary>
        public bool SetCurrentStore(ref List<string> storeAddress)
        {
            Dictionary CurrentCertStore = new Dictionary();
            AddStoreAddrToDict(storeAddress[0], ref CurrentCertStore);
            if (storeAddress.Count > 1)
            {
                Dictionary dictOfAdditionalStores = new Dictionary();
                dictOfAdditionalStores.Add("Count", storeAddress.Count - 1);
                for (int i = 1; i < storeAddress.Count; i++)
                {
                    Dictionary dictAdditionalStoreParameters = new Dictionary();
                    AddStoreAddrToDict(storeAddress[i], ref dictAdditionalStoreParameters);
                    dictOfAdditionalStores.Add("AdditionalStore" + i, dictAdditionalStoreParameters);
                }
                CurrentCertStore.Add("AdditionalStores", dictOfAdditionalStores);
            }
            try
            {
                EosPKI.SetCurrentStore(CurrentCertStore);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // This COM error code switches the handler into demo mode; the user is still told
                // that the stores could not be set, and false is returned.
                if (ex.ErrorCode == -2147467259) bIsDemoMode = true;
                MessageBox.Show("Не удалось установить выбранные хранилища в качестве рабочего!\r\n Сообщение об ошибке: " + ex.Message + "\r\nПожалуйста, измените список хранилищ.", "Ошибка получения списка сертификатов");
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Не удалось установить выбранные хранилища в качестве рабочего!\r\n Сообщение об ошибке: " + ex.Message + "\r\nПожалуйста, измените список хранилищ.", "Ошибка получения списка сертификатов");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Считывает данные из выбранного профиля из базы данных и записывает данные в объект "текущий профиль"
        /// </summary>
        /// <param name="currentProfile"></param>
        /// <param name="profileListComboBox"></param>
        public void ReadProfileFromBase(ref ProfileConfiguration currentProfile, ref ComboBox profileListComboBox)
        {
            // Index 0 of the profile list stands for "no profile", which clears the current
            // profile instead of reading one.
            if (profileListComboBox.SelectedIndex != 0)
            {
                string strProfileName = profileListComboBox.SelectedItem.ToString();
                if (!currentProfile.ReadProfile(strProfileName, iProfileType))
                {
                    MessageBox.Show("Не удалось прочитать выбранный профиль! Выберите другой профиль!", "Ошибка чтения профиля");
                    return;
                }
            }
            else
            {
                currentProfile.ClearProfile();
            }

        }

        /// <summary>
        /// Корректирует параметры выбора хранилища на форме в соответствии с адресом хранилища, принятыми из профиля или из менеджера приложений
        /// </summary>
        /// <param name="strFullCertStoreAddress">полный адрес хранилища</param>
        /// <param name="treeView">"Первое" дерево, в котором отображаются хранилища</param>
        /// <param name="storeLocationComboBox">Выпадающий список для выбора расположения хранилища</param>
        /// <param name="storeAddressTextbox">текстовое поле для ввода адреса хранилища</param>
        /// <param name="bStoreWasSelected">Идентификатор выбора хранилища</param>
        /// <param name="fullSelectedStoreAddressTextBox">Текстовое поле, в котором содержится полный выбранный адрес хранилища</param>
        public void ApplyStoreAddress(string strFullCertStoreAddress,
                                      ref TreeView storeTree,
                                      ref Button storeSearch,
                                      ref ComboBox storeLocationComboBox,
                                      ref TextBox storeAddressTextbox,
                                      ref bool bStoreWasSelected,
                                      ref TextBox fullSelectedStoreAddressTextBox)
        {
            storeAddressTextbox.Text = "";
            fullSelectedStoreAddressTextBox.Text = "";
            bStoreWasSelected = false;
            storeTree.SelectedNode = null;

            // Empty input still goes through GetStoreParameters, which maps it to sscu:My, so the
            // tree is filled with the default store.
            if (strFullCertStoreAddress == "")
            {
                storeLocationComboBox.SelectedIndex = 0;
                storeAddressTextbox.Text = "";
            }


            string strStoreAddress = "";
            string strStoreLocation = "";
            string strStoreName = "";
            GetStoreParameters(strFullCertStoreAddress, out strStoreLocation, out strStoreAddress, out strStoreName);

            // Устанавливаем на форме тип выбранного хранилища
            switch (strStoreLocation)
            {
                case "sscu":
                    storeLocationComboBox.SelectedIndex = 0;
                    break;
                // "ssu" is treated as the same location as "sscu".
                case "ssu":          //да, SSU == SSCU
                    storeLocationComboBox.SelectedIndex = 0;
                    break;
                case "sslm":
                    storeLocationComboBox.SelectedIndex = 1;
                    break;
                case "sss":
                    storeLocationComboBox.SelectedIndex = 2;
                    break;
                case "remote":
                    storeLocationComboBox.SelectedIndex = 3;
                    break;
                default:
                    storeLocationComboBox.SelectedIndex = 0;
                    break;
            }


            // Устанавливаем имя хранилища на форме
            // сбрасываем значение из формы как признак запроса на изменение
            storeAddressTextbox.Tag = true;
            storeAddressTextbox.Clear();
            storeAddressTextbox.Text = strStoreAddress;
            // если загружается введенное значение, то сделать его неактивным
            if (strStoreAddress != "")
            {
                storeAddressTextbox.Tag = false;
            }

            // Устанавливаем на форме список найденных сертификатов в хранилище (в выпадающем списке)
            if (!(FillCertificateStoreTree(strStoreName, ref storeTree, ref storeSearch, ref storeLocationComboBox, ref storeAddressTextbox, ref bStoreWasSelected)))
            {
                return;
            }

            // The store counts as selected only when a real address was applied, not for the
            // sscu:My default.
            if (strFullCertStoreAddress != "")
            {
                bStoreWasSelected = true;
            }
        }

        /// <summary>
        /// Автоматически выбирает идентифцированный сертификат пользователя или добавляет идентификатор сертификата в список для
        /// последующего выбора
        /// </summary>
        /// <param name="currentProfile"></param>
        /// <param name="treeView"></param>
        /// <param name="bCertificateWasSelected"></param>
        public void ApplyCertIdFromProfile(ref string strUserCertId, ref TreeView treeView, ref bool bCertificateWasSelected, ref List<string> profileList)
        {
            // Remote mode is read from a fresh ApplicationConfiguration on every call, so the tree
            // reflects the saved setting rather than a caller's flag.
            FillCertStoresAndCertsTree(strUserCertId, ref treeView, new ApplicationConfiguration().EnableRemoteMode, ref profileList, ref bCertificateWasSelected);
            // Expanding inside BeginUpdate/EndUpdate redraws the tree instead of scrolling its
            // window; under Mono that scroll waits for an X event that the loading window's thread
            // may take first, and the wizard hangs.
            treeView.BeginUpdate();
            foreach (TreeNode node in treeView.Nodes)
            {
                node.Expand();
            }
            treeView.EndUpdate();
        }

        /// <summary>
        /// Returns false and shows a message when the tree holds no stores; otherwise, if the list
        /// changed, the caller's profileList is replaced by the list read from the tree.
        /// </summary>
        public bool StoreSelectionPageLeft(ref List<string> profileList,
                                           ref TreeView treeView,
                                           bool bIsRemote,
                                           ref bool bStoreWasSelected,
                                           ref bool bStoreConfigurationWasChanged)
        {
            List<string> tempList = new List<string>(0);
            LoadListFromTree(ref treeView, ref tempList);
            // The list is reloaded from the tree because the user may have changed stores without
            // clicking a node.
            if (!IsListEqual(ref tempList, ref profileList))
            {
                bStoreConfigurationWasChanged = true;
            }

            // передаем новый список из дерева в переменную БЕЗ обновления дерева
            if (tempList.Count != 0)
            {
                bStoreWasSelected = true;
                // После выхода со страницы надо загрузить список хранилищ из дерева, так
                // как дерево - не обязательно кликнутое

                if (bStoreConfigurationWasChanged)
                {
                    profileList.Clear();
                    // The ref parameter now points to the new list; the old list object is emptied
                    // first, so other holders of it see an empty list.
                    profileList = tempList;
                }
            }
            else
            {
                bStoreWasSelected = false;
                MessageBox.Show("Не выбрано ни одно хранилище сертификатов! Пожалуйста, выберите хотя бы одно хранилище", "Ошибка в коллекции хранилищ");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Действия, выполняемые при выходе из страницы с выбором сертификата
        /// </summary>
        /// <param name="bCertificateWasSelected"></param>
        /// <param name="currentProfile"></param>
        /// <param name="bProfileWasChanged"></param>
        /// <returns></returns>
        public bool CertSelectionPageLeft(ref bool bCertificateWasSelected,
                                          ref ProfileConfiguration currentProfile,
                                          ref bool bProfileWasChanged,
                                          ref string strOldCertId,
                                          string strNewCertId,
                                          ref TreeView treeView,
                                          ref List<string> profileList)
        {
            // Определяем - отметил ли пользователь сертификат из предыдущих контейнеров
            if (bCertificateWasSelected)
            {
                // A profile counts as loaded when it has a name and a type and has not been
                // changed yet; only then is the user asked before overwriting its certificate.
                if (currentProfile.strProfileName != "" && currentProfile.iProfileType != -1 && !bProfileWasChanged)
                {
                    if (strOldCertId != "")
                    {
                        
                        if (strNewCertId != "" && strNewCertId != strOldCertId)
                        {
                            DialogResult ds = MessageBox.Show("Вы уверены, что хотите изменить настройки данного профиля?", "Изменение идентификатора сертификата пользователя", MessageBoxButtons.YesNoCancel);
                            if (ds == DialogResult.Yes)
                            {
                                strOldCertId = strNewCertId;
                                bProfileWasChanged = true;
                            }
                            else
                            {
                                // On No or Cancel the tree is rebuilt and the old certificate is
                                // reselected; only Cancel keeps the user on the page.
                                ApplyCertIdFromProfile(ref strOldCertId, ref treeView, ref bCertificateWasSelected, ref profileList);
                                if (ds == DialogResult.Cancel)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (strNewCertId != "")
                        {
                            strOldCertId = strNewCertId;
                            bProfileWasChanged = true;
                        }
                        else
                        {
                            // A selection flag without a certificate id is reset, although the
                            // method still returns true.
                            bCertificateWasSelected = false;
                        }
                    }
                }
                else
                {
                    if (strNewCertId != "")
                    {
                        strOldCertId = strNewCertId;
                        bProfileWasChanged = true;
                    }
                    else
                    {
                        bCertificateWasSelected = false;
                    }
                }
            }
            else
            {
                // Leaving the page without a selected certificate is refused.
                MessageBox.Show("Не выбран сертификат пользователя! Для продолжения выберите сертификат из списка.", "Ошибка в идентификаторе сертификата пользователя");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the three parts of the address under the keys StoreLocation, StoreAddress and
        /// StoreName, which SetCurrentStore passes to the PKI library.
        /// </summary>
        private void AddStoreAddrToDict(string strFullStoreAddress, ref Dictionary dict)
        {
            string strStoreAddress = "";
            string strStoreLocation = "";
            string strStoreName = "";
            GetStoreParameters(strFullStoreAddress, out strStoreLocation, out strStoreAddress, out strStoreName);
            dict.Add("StoreLocation", strStoreLocation);
            dict.Add("StoreAddress", strStoreAddress);
            dict.Add("StoreName", strStoreName);
        }

        /// <summary>
        /// Добавляет указанный узел хранилища в указанное дерево
        /// Используется для указания хранилища, где необходимо создать новый сертификат/контейнер с закрытым ключом
        /// @param tree дерево, в которое добавляется хранилище
        /// @param tree добавляемое хранилище 
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="node"></param>
        public void AddStoreNodeToTree(ref TreeView tree, ref TreeNode node)
        {
            bool bStoreWasSelected = true;
            AddStoreNodeToTree(ref tree, ref node, ref bStoreWasSelected);
        }


        /// <summary>
        /// Добавляет указанный узел хранилища в указанное дерево
        /// Используется для указания хранилища, где необходимо создать новый сертификат/контейнер с закрытым ключом
        /// @param tree киллекция хранилищ, в которую добавляется хранилище
        /// @param tree добавляемое хранилище 
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="node"></param>
        /// <param name="bCertStoreWasSelected">Указывает, был ли выбран хотя бы один сертификат (true)</param>
        public void AddStoreNodeToTree(ref TreeView tree, ref TreeNode node, ref bool bCertStoreWasSelected)
        {
            // The flag stays false if a duplicate name throws below; it is set to true only after
            // the node is added.
            bCertStoreWasSelected = false;

            // проверяем, что хранилище с тем же именем не было загружено ранее
            foreach (TreeNode certStore in tree.Nodes)
            {
                if (certStore.Text == node.Text)
                {
                    // Store nodes are compared by their text, which is the full store address, so
                    // the same address cannot appear twice.
                    throw new ApplicationException("Хранилище не было добавлено в коллекцию, так как хранилище с таким адресом уже присутствует в коллекции!");
                }
            }
            bool bAlreadySelected = true;

            // Certificates are loaded under the node before it joins the tree, so the marking
            // passes below already see them.
            AddCertificatesToNodeCollection(node.Nodes, ref bAlreadySelected, node.Text);

            tree.Nodes.Add(node);
            tree.ShowNodeToolTips = true;
            // Both passes walk every store in the tree, not only the new one, so older nodes are
            // restyled each time.
            MarkCertsWithPrivateKeys(ref tree);
            MarkInvalidCerts(ref tree);

            // сообщаем, что хотя бы одно хранилище выбрано
            bCertStoreWasSelected = true;
        }

        private void MarkInvalidCerts(ref TreeView tree)
        {
            foreach (TreeNode certStore in tree.Nodes)
            {
                foreach (TreeNode cert in certStore.Nodes)
                {
                    // Если указан некорректный сертификат
                    if (cert.Tag != null)
                    {
                        // Any tag other than "VALID", compared ignoring case, marks the
                        // certificate as invalid; text after the first 8 characters ("INVALID ")
                        // is appended to the tooltip as the reason.
                        if (string.Compare(cert.Tag.ToString(), "VALID", true) != 0)
                        {
                            string strInvalidLabel = "INVALID ";
                            // A certificate marked by an earlier pass already has the reason.
                            if (cert.Tag.ToString().Length > strInvalidLabel.Length && cert.BackColor != Color.DarkRed)
                            {
                                cert.ToolTipText += cert.Tag.ToString().Substring(strInvalidLabel.Length);
                            }
                            cert.BackColor = Color.DarkRed;
                            cert.ForeColor = Color.Yellow;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Выделяет жирным шрифтом все сертификаты, к которым привязан закрытый ключ
        /// </summary>
        /// <param name="tree"></param>
        private void MarkCertsWithPrivateKeys(ref TreeView tree)
        {
            foreach (TreeNode certStore in tree.Nodes)
            {
                foreach (TreeNode cert in certStore.Nodes)
                {
                    // A certificate has a private key when it has a child node keyed
                    // "HasPrivateKey"; that node and the certificate are both shown in bold, with
                    // fonts made once, when the certificate is first marked.
                    if (cert.Nodes["HasPrivateKey"] != null && cert.NodeFont?.Bold != true)
                    {
                        cert.NodeFont = new Font(tree.Font, FontStyle.Bold);
                        cert.Nodes["HasPrivateKey"].NodeFont = new Font(tree.Font, FontStyle.Bold);
                    }
                }
            }
        }

        /// <summary>
        /// Удаляет выделенный в коллекции хранилищ элемент из дерева
        /// B случае, если выделен сертификат, то данный метод удалит узел, соответствующий
        /// хранилищу, к которому относится сертификат.
        /// </summary>
        /// <param name="treeView"></param>
        public void RemoveSelectedStoreNodeFromTree(ref TreeView treeView)
        {
            if (treeView.SelectedNode != null)
            {
                // Climbs from a certificate to its root store node, so removing always drops a
                // whole store.
                while (treeView.SelectedNode.Level > 0)
                {
                    treeView.SelectedNode = treeView.SelectedNode.Parent;
                }
                if (MessageBox.Show("Вы действительно хотите удалить данное хранилище сертификатов из списка хранилищ?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    treeView.Nodes.Remove(treeView.SelectedNode);
                    return;
                }
            }
        }

        /// <summary>
        /// Создает дерево сертификатов для расположения, заданного в пути к хранилищу. Путь к хранилищу начинается с типа расположения (SSCU, SSLM, SSS или REMOTE)
        /// и содержит наименование хранилища (MY, ROOT и т.д). Пути к хранилищам можно использовать для указания системного реестра, файловой системы или LDAP-сервера.
        /// Например SSCU:My, SSLM:ROOT, SSS:Remote:MY, SSS:ROOT
        /// просто MY (т.е. без указания типа расположения) - выбирает хранилище по умолчанию "MY", как правило расположенное в системном реестре текущего пользователя.
        /// </summary>
        /// <param name="strUserCertId">Строка, указывающая сертификат для выбора</param>
        /// <param name="dstTreeView">Вызывающий элемент</param>
        /// <param name="bIsRemote">Признак работы приложения независимо от учетной записи, запустившей проверку</param>
        /// <param name="srcList">Список адресов хранилищ</param>
        /// <param name="bCertWasSelected">Указатель на выбор сертификата в списке</param>
        public void FillCertStoresAndCertsTree(string strUserCertId, ref TreeView dstTreeView, bool bIsRemote, ref List<string> srcList, ref bool bCertWasSelected)
        {
            List<string> dstList = new List<string>(0);
            FillCertStoresAndCertsTree(strUserCertId, ref dstTreeView, bIsRemote, ref srcList, ref dstList, ref bCertWasSelected);
        }

        /// <summary>
        /// Создает дерево сертификатов для расположения, заданного в пути к хранилищу. Путь к хранилищу начинается с типа расположения (SSCU, SSLM, SSS или REMOTE)
        /// и содержит наименование хранилища (MY, ROOT и т.д). Пути к хранилищам можно использовать для указания системного реестра, файловой системы или LDAP-сервера.
        /// Например SSCU:My, SSLM:ROOT, SSS:Remote:MY, SSS:ROOT
        /// просто MY (т.е. без указания типа расположения) - выбирает хранилище по умолчанию "MY", как правило расположенное в системном реестре текущего пользователя.
        /// </summary>
        /// <param name="storeTree">Вызывающий элемент</param>
        /// <param name="bIsRemote">Признак работы приложения независимо от учетной записи, запустившей проверку</param>
        /// <param name="srcList">Список адресов хранилищ</param>
        /// <param name="bCertStoreWasSelected">Указатель на выбор хранилища</param>
        public void FillCertStoresAndCertsTree(ref TreeView dstTreeView, bool bIsRemote, ref List<string> srcList, ref bool bCertStoreWasSelected)
        {
            bCertStoreWasSelected = false;
            FillCertStoresAndCertsTree(ref dstTreeView, bIsRemote, ref srcList);
            if (dstTreeView.Nodes.Count > 0) bCertStoreWasSelected = true;
        }

        /// <summary>
        /// Создает дерево сертификатов для расположения, заданного в пути к хранилищу. Путь к хранилищу начинается с типа расположения (SSCU, SSLM, SSS или REMOTE)
        /// и содержит наименование хранилища (MY, ROOT и т.д). Пути к хранилищам можно использовать для указания системного реестра, файловой системы или LDAP-сервера.
        /// Например SSCU:My, SSLM:ROOT, SSS:Remote:MY, SSS:ROOT
        /// просто MY (т.е. без указания типа расположения) - выбирает хранилище по умолчанию "MY", как правило расположенное в системном реестре текущего пользователя.
        /// </summary>
        /// <param name="dstTreeView">Вызывающий элемент</param>
        /// <param name="bIsRemote">Признак работы приложения независимо от учетной записи, запустившей проверку</param>
        /// <param name="srcList">Список адресов хранилищ</param>
        public void FillCertStoresAndCertsTree(ref TreeView dstTreeView, bool bIsRemote, ref List<string> srcList)
        {
            List<string> dstList = new List<string>(0);
            bool bCertStoreWasSelected = true;
            FillCertStoresAndCertsTree("", ref dstTreeView, bIsRemote, ref srcList, ref dstList, ref bCertStoreWasSelected);
            return;
        }

        /// <summary>
        /// Создает дерево сертификатов для расположения, заданного в пути к хранилищу. Путь к хранилищу начинается с типа расположения (SSCU, SSLM, SSS или REMOTE)
        /// и содержит наименование хранилища (MY, ROOT и т.д). Пути к хранилищам можно использовать для указания системного реестра, файловой системы или LDAP-сервера.
        /// Например SSCU:My, SSLM:ROOT, SSS:Remote:MY, SSS:ROOT
        /// просто MY (т.е. без указания типа расположения) - выбирает хранилище по умолчанию "MY", как правило расположенное в системном реестре текущего пользователя.
        /// </summary>
        /// <param name="dstTreeView">Вызывающий элемент</param>
        /// <param name="bIsRemote">Признак работы приложения независимо от учетной записи, запустившей проверку</param>
        /// <param name="srcList">Список адресов хранилищ</param>
        /// <param name="dstList">Список с правильными адресами, принятые в дерево</param>
        public void FillCertStoresAndCertsTree(ref TreeView dstTreeView, bool bIsRemote, ref List<string> srcList, ref List<string> dstList)
        {
            bool bCertStoreWasSelected = true;
            FillCertStoresAndCertsTree("", ref dstTreeView, bIsRemote, ref srcList, ref dstList, ref bCertStoreWasSelected);
        }

        /// <summary>
        /// Создает дерево сертификатов.В дереве странслируются хранилища, входящие в коллекцию и сертификаты, находящиеся
        /// в хранилище. 
        /// </summary>
        /// <param name="strUserCertId">Строка, указывающая сертификат для выбора</param>
        /// <param name="dstTreeView">Вызывающий элемент</param>
        /// <param name="bIsRemote">Признак работы приложения независимо от учетной записи, запустившей проверку</param>
        /// <param name="srcList">Список адресов хранилищ пользователя текущего профиля для заполнения</param>
        /// <param name="dstList">Список для заполнения хранилищами, прочитанными из дерева</param>
        /// <param name="bCertWasSelected">Указатель null на признак выбора сертификата</param>
        public void FillCertStoresAndCertsTree(string strUserCertId, ref TreeView dstTreeView, bool bIsRemote, ref List<string> srcList, ref List<string> dstList, ref bool bCertWasSelected)
        {
            // Clears the tree and rebuilds it from srcList; each store is added in order and the
            // first certificate whose text equals strUserCertId is selected.
            bCertWasSelected = false;
            dstTreeView.Nodes.Clear();
            // dstList receives the stores that are added to the tree.
            dstList.Clear();

            if (srcList.Count == 0)
            {
                return;
            }
            foreach (string strFullStoreAddress in srcList)
            {
                if (bIsRemote)
                {
                    // Определяем расположение хранилища
                    string strStoreAddress = "";
                    string strStoreLocation = "";
                    string strStoreName = "";
                    GetStoreParameters(strFullStoreAddress, out strStoreLocation, out strStoreAddress, out strStoreName);
                    if (bIsRemote)
                    // в случае работы в удаленном режиме нужно отфильтровать выбор пользователя.
                    // Неверные варианты = sscu, sslm (без удаленного адреса)
                    {
                        // In remote mode stores of the current account are skipped: any sscu store
                        // and sslm without a remote address.
                        if (strStoreLocation == "sscu" || (strStoreLocation == "sslm" && strStoreAddress == ""))
                        {
                            MessageBox.Show("Хранилище для сертификатов по адресу " + strFullStoreAddress + " является хранилищем текущей учетной записи пользователя.\r\nДанный вариант настройки недоступен в удаленном режиме, хранилище не будет добавлено в коллекцию", "Ошибка выбора расположения хранилища сертификатов", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            continue;
                        }
                    }
                }

                // Добавляем хранилище в дерево
                try
                {
                    TreeNode currentStore = new TreeNode(strFullStoreAddress);
                    AddStoreNodeToTree(ref dstTreeView, ref currentStore);
                    dstList.Add(strFullStoreAddress);
                }
                catch (Exception ex)
                {
                    // A store that fails to load, for example a duplicate, is reported and
                    // skipped; the loop carries on with the next one.
                    MessageBox.Show(ex.Message, "Ошибка добавления хранилища в коллекцию хранилищ");
                }

                // Пробегаем по всем сертификатам хранилища - если праметр выбора сертификата
                // еще не установлен, то проверяем, равен ли субъект сертификата тому,
                // что указан в профиле
                if (!bCertWasSelected && string.Compare(strUserCertId, "") != 0)
                {
                    bCertWasSelected = SelectCertificateInTree(ref dstTreeView, strUserCertId);
                }
            }

            // The warning is shown only when a certificate id was given and no store contained it.
            if (!bCertWasSelected && string.Compare(strUserCertId, "") != 0)
            {
                MessageBox.Show("Сертификат, указанный в профиле отсутствует в хранилищах, входящих в коллекцию, или указан неверный идентификатор сертификата пользователя!\r\nНеобходимо заново выбрать сертификат пользователя", "Ошибка идентификатора сертификата пользователя");
            }
        }

        /// <summary>
        /// Ищет сертификат по указанному идентификатору и выбирает его в соответствующей ветке дерева
        /// </summary>
        /// <param name="treeView">Дерево, по которому ищется сертификат</param>
        /// <param name="strUserCertId">Строка с идентификатором искомого сертификата</param>
        /// <returns>true, если сертификат найден в дереве</returns>
        public bool SelectCertificateInTree(ref TreeView treeView, string strUserCertId)
        {
            bool bCertAddressFound = false;
            foreach (TreeNode storePath in treeView.Nodes)
            {
                foreach (TreeNode cert in storePath.Nodes)
                {
                    // Matching uses the node text exactly, which is case-sensitive.
                    if (cert.Text == strUserCertId)
                    {
                        treeView.SelectedNode = cert;
                        bCertAddressFound = true;
                        break;
                    }
                }
                if (bCertAddressFound) break;
            }

            return bCertAddressFound;
        }

        /// <summary>
        /// Составляет список хранилищ из указанного дерева
        /// </summary>
        /// <param name="currentHandler">Заполняемый обработчик</param>
        public void LoadListFromTree(ref TreeView srcTreeView, ref List<string> dstList)
        {
            dstList.Clear();
            foreach (TreeNode storeNode in srcTreeView.Nodes)
            {
                // Duplicate store names are written to the list only once.
                if (!dstList.Contains(storeNode.Text)) dstList.Add(storeNode.Text);
            }
        }


        /// <summary>
        /// Показывает форму для добавления хранилища в коллекцию хранилищ
        /// </summary>
        /// <param name="bStoreAddressWasSelected"></param>
        /// <param name="treeView"></param>
        /// <param name="strPKIInitString"></param>
        public void AddStoreToCollection(ref bool bStoreAddressWasSelected, ref TreeView treeView, string strPKIInitString, IWin32Window owner)
        {
            try
            {
                AddStoreToCollectionForm addStoreForm = new AddStoreToCollectionForm();
                // bIsDemoMode is passed by ref, so the dialog can change the handler's demo flag.
                addStoreForm.InitializeForm(ref bIsDemoMode, new ApplicationConfiguration().EnableRemoteMode, strPKIInitString);
                if (addStoreForm.ShowDialog(owner) == DialogResult.OK)
                {
                    TreeNode addedStore = new TreeNode(addStoreForm.strStoreAddress);
                    // A duplicate address throws here and is shown by the catch below; the tree
                    // stays unchanged.
                    AddStoreNodeToTree(ref treeView, ref addedStore, ref bStoreAddressWasSelected);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка добавления хранилища в коллекцию хранилищ");
            }
        }


        /// <summary>
        /// Проверяем, изменился ли список хранилищ в дереве с учетом текущего
        /// </summary>
        /// <param name="treePKIHandler"></param>
        /// <param name="currentPKIHandler"></param>
        public bool HasStoreListChanged(ref TreeView tree, ref List<string> list)
        {
            bool bChanged = false;
            List<string> treeList = new List<string>(0);
            LoadListFromTree(ref tree, ref treeList);
            if (!IsListEqual(ref treeList, ref list)) // если списки различаются, записываем изменения в обработчик
            {
                bChanged = true;
            }
            return bChanged;
        }

        /// <summary>
        /// Lists match when they have the same count and every item of list1 is in list2; order is
        /// ignored, and duplicates can make unequal lists compare as equal.
        /// </summary>
        private bool IsListEqual(ref List<string> list1, ref List<string> list2)
        {
            // Проверяем равенство непротиворечивых списков
            bool bEqual = true;
            if (list1.Count != list2.Count)
            {
                return false;
            }

            foreach (string StoreItem in list1)
            {
                if (!(list2.Contains(StoreItem)))
                {
                    bEqual = false;
                    break;
                }
            }
            return bEqual;
        }


        /// <summary>
        /// Обновляет дерево хранилищ сертификатов
        /// </summary>
        /// <param name="treeView">Дерево хранилищ, которое требуется обновить</param>
        /// <param name="bIsRemote">Индикатор запуска мастера под другим пользователем</param>
        public void RefreshCertStoresAndCertsTree(ref TreeView treeView, bool bIsRemote)
        {
            // The tree is rebuilt from its own node texts, so any certificate selection is lost.
            List<string> storelist = new List<string>(0);
            foreach (System.Windows.Forms.TreeNode node in treeView.Nodes)
            {
                storelist.Add(node.Text);
            }
            FillCertStoresAndCertsTree(ref treeView, bIsRemote, ref storelist);
        }

    }
}
