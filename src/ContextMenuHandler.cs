using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Scripting;

namespace CARMAContextMenuHandler
{
    /// <summary>
    /// Построение контекстного меню
    /// </summary>
    [Guid("42C079D1-AFEB-47a7-817D-F79BAF64FDB9")]
    [ProgId("CARMAContextMenuHandler.ContextMenuHandler")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IContextMenuHandler))]
    public class ContextMenuHandler : IContextMenuHandler
    {
        /// <summary>
        /// Menu ids are these values plus a base of last profile index + 1, so every command id
        /// lies above every profile index. Example: last index 4 gives base 5, Sign = 5, Settings =
        /// 13. ProfileMetadata.GetParametersOptions subtracts the same base, so the values and
        /// order here must stay in step with it.
        /// </summary>
        public enum Command
        {
            None = -1,
            Sign = 0,
            Encrypt,
            Decrypt,
            Verify,
            SignAndEncrypt,
            DecryptAndVerify,
            AddSign,
            CoSign,
            Settings,
            DeleteProfile,
            SignEmail,
            EncryptEmail,
            SignEncryptEmail
        };

        private bool _bThrowExceptions = false;
        /// <summary>
        /// When true, "ThrowExceptions" is added as the last argument of every operation call
        /// below.
        /// </summary>
        public bool ThrowExceptions //параметр, отвечающий за то, выбрасывать ли исключения при обращении к объекту COM
        {
            get
            {
                return _bThrowExceptions;
            }
            set
            {
                _bThrowExceptions = value;
            }
        }

        /// <summary>
        /// Fills the caller's Scripting.Dictionary with entries of three kinds: caption to command
        /// id, a nested Dictionary for the submenu, or "MF_SEPARATOR". Dictionary.Add fails on a
        /// duplicate key, so every caption and every separator key (Flag1, Flag2, Flag4, Flag5)
        /// must be unique within its dictionary.
        /// </summary>
        public void GetMenuStructure(ref object menuStructureDictionary)
        {
            bool bUnconfigured = false; //параметр, определяющий, не настроена ли работа приложения

            ApplicationConfiguration appConfig = new ApplicationConfiguration();
            // An empty profile folder is the only test for an unconfigured application.
            if (appConfig.ProfileFolder == "")
            {
                bUnconfigured = true;
            }


            ProfileConfiguration profileConfiguration = new ProfileConfiguration(appConfig.ProfileFolder);
            // The base is recomputed on each call, so every command id shifts whenever a profile
            // is added or deleted.
            int iProfileIndex = profileConfiguration.GetLastProfileIndex()+1;

            
            Object key, item;
            //составляем подменю
            Dictionary dictSubmenu = new DictionaryClass();
            // NumberOfItems is set separately for each mode and must be kept in step with the
            // entries added for that mode below.
            key = "NumberOfItems"; item = 10;
            if(appConfig.EnableRemoteMode || bUnconfigured) //при использовании удалённого режима, а также при неконфигурации работы приложения выводим только "объём" подменю
            {
                item = 2;
            }

            dictSubmenu.Add(ref key, ref item);

            if (!appConfig.EnableRemoteMode && !bUnconfigured)
            {
                key = "Добавить ЭП к существующей"; item = Command.AddSign + iProfileIndex;
                dictSubmenu.Add(ref key, ref item);
                key = "Заверить выбранную ЭП"; item = Command.CoSign + iProfileIndex;
                dictSubmenu.Add(ref key, ref item);
                key = "Flag1"; item = "MF_SEPARATOR";
                dictSubmenu.Add(ref key, ref item);
            }

            if (!appConfig.EnableRemoteMode && !bUnconfigured) //формирование объединенных операций - доступны только в стандартном режиме
            {
                key = "Подписать и зашифровать файл"; item = Command.SignAndEncrypt + iProfileIndex;
                dictSubmenu.Add(ref key, ref item);

                key = "Подписать и зашифровать файл и отправить по e-mail"; item = Command.SignEncryptEmail + iProfileIndex;
                dictSubmenu.Add(ref key, ref item);

                key = "Расшифровать и проверить подпись"; item = Command.DecryptAndVerify + iProfileIndex;
                dictSubmenu.Add(ref key, ref item);

                key = "Flag2"; item = "MF_SEPARATOR";
                dictSubmenu.Add(ref key, ref item);
            }

            key = "Настройки приложения"; item = Command.Settings + iProfileIndex;
            dictSubmenu.Add(ref key, ref item);

            key = "Удалить профиль"; item = Command.DeleteProfile + iProfileIndex;
            dictSubmenu.Add(ref key, ref item);


            //определяем опции для элементов меню верхнего уровня
            key = "NumberOfItems"; item = 11;

            if (appConfig.EnableRemoteMode) //при использовании удалённого режима выводим только "объём" меню
            {
                item = 4;
            }

            // This runs after the remote check, so an unconfigured application gets 3 even in
            // remote mode.
            if (bUnconfigured) //при выбранной неконфигурации работы приложения выводим только "объём" меню
            {
                item = 3;
            }

            ((Dictionary)menuStructureDictionary).Add(ref key, ref item);

            if (!appConfig.EnableRemoteMode && !bUnconfigured)
            {
                key = "Подписать файл"; item = Command.Sign + iProfileIndex;
                ((Dictionary)menuStructureDictionary).Add(ref key, ref item);
                key = "Подписать файл и отправить по e-mail"; item = Command.SignEmail + iProfileIndex;
                ((Dictionary)menuStructureDictionary).Add(ref key, ref item);
                key = "Зашифровать файл"; item = Command.Encrypt + iProfileIndex;
                ((Dictionary)menuStructureDictionary).Add(ref key, ref item);
                key = "Зашифровать файл и отправить по e-mail"; item = Command.EncryptEmail + iProfileIndex;
                ((Dictionary)menuStructureDictionary).Add(ref key, ref item);
                key = "Flag5"; item = "MF_SEPARATOR";
                ((Dictionary)menuStructureDictionary).Add(ref key, ref item);
            }
            // Verify stays available in remote mode; Decrypt does not.
            if (!bUnconfigured)
            {
                key = "Проверить подпись"; item = Command.Verify + iProfileIndex;
                ((Dictionary)menuStructureDictionary).Add(ref key, ref item);
                if (!appConfig.EnableRemoteMode)
                {
                    key = "Расшифровать файл"; item = Command.Decrypt + iProfileIndex;
                    ((Dictionary)menuStructureDictionary).Add(ref key, ref item);
                }
                key = "Flag4"; item = "MF_SEPARATOR";
                ((Dictionary)menuStructureDictionary).Add(ref key, ref item);
            }

            // The submenu is added after the top-level items, so it follows them in the
            // dictionary's insertion order.
            key = "КАРМА"; item = dictSubmenu;
            ((Dictionary)menuStructureDictionary).Add(ref key, ref item);
            key = "ActiveOnVerbsOnly"; item = true;
            ((Dictionary)menuStructureDictionary).Add(ref key, ref item);
        }

        /// <summary>
        /// Возвращает путь к каталогу приложения
        /// </summary>
        /// <returns></returns>
        public string GetStartPath()
        {
            return Program.GetStartPath();
        }

        public void GetCommandString(ref object menuStructureDictionary)
        {

        }

        public UInt32 GetDefaultSignCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.Sign);
        }

        public UInt32 GetDefaultAddSignCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.AddSign);
        }

        public UInt32 GetDefaultCoSignCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.CoSign);
        }

        public UInt32 GetDefaultVerifyCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.Verify);
        }

        public UInt32 GetDefaultEncryptCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.Encrypt);
        }

        public UInt32 GetDefaultDecryptCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.Decrypt);
        }

        public UInt32 GetDefaultSignAndEncryptCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.SignAndEncrypt);
        }

        public UInt32 GetDefaultDecryptAndVerifyCommand()
        {
            return Program.GetOperationDefaultCommand(Program.OperationType.DecryptAndVerify);
        }

        /// <summary>
        /// Произвести подпись выбранного файла профилем по умолчанию
        /// </summary>
        /// <param name="FileName">Полный с путем и расширением файл для подписи</param>
        /// <param name="SignFileName">Полный с путем и расширением файл для сохранения подписи</param>
        /// <param name="IsAttached">Режим работы подписи: присоединенная подпись, он же магический код операции</param>
        public void SignWithDefaultProfile(string FileName, string SignFileName, bool IsAttached)
        {
            // Each operation packs its inputs into "Key:value" arguments and runs Program.Main in
            // this process.
            List<string> slArgs = new List<string>(0);

            slArgs.Add("MethodId:" + GetDefaultSignCommand().ToString());
            slArgs.Add("FileName:" + FileName);
            slArgs.Add("FileName2:" + SignFileName);
            // This argument is always sent; ForceAttached is added only when IsAttached is true.
            slArgs.Add("BlockAttachedCheckbox");
            if (IsAttached) { slArgs.Add("ForceAttached"); }

            if (_bThrowExceptions) { slArgs.Add("ThrowExceptions"); }

            Program.Main(slArgs.ToArray());
        }

        /// <summary>
        /// Проверка подписи выбранного файла
        /// </summary>
        /// <param name="FileName">Полный с путем и расширением проверяемый файл</param>
        /// <param name="SignFileName">Полный с путем и расширением проверять файл-подпись</param>
        /// <param name="IgnoreSignatureExtension">Пропуск проверки расширения Файла-Подписи</param>
        public void VerifySignature(string FileName, string SignFileName, bool IgnoreSignatureExtension)
        {
            List<string> slArgs = new List<string>(0);

            slArgs.Add("MethodId:" + GetDefaultVerifyCommand().ToString());
            // The roles are swapped relative to signing: FileName carries the signature file and
            // FileName2 the checked file. This matches ProfileMetadata, where Verify's first
            // parameter is the signature.
            slArgs.Add("FileName2:" + FileName);
            slArgs.Add("FileName:" + SignFileName);
            if (IgnoreSignatureExtension) { slArgs.Add("IgnoreExtension"); }

            if (_bThrowExceptions) { slArgs.Add("ThrowExceptions"); }

            Program.Main(slArgs.ToArray());
        }

        /// <summary>
        /// Зашифровать выбранный файл
        /// </summary>
        /// <param name="FileName">Полный с путем и расширением файл для зашифрования</param>
        /// <param name="ResultFileName">Полный с путем и расширением файл для сохранения зашифрованного файла</param>
        public void Encrypt(string FileName, string ResultFileName)
        {
            List<string> slArgs = new List<string>(0);

            slArgs.Add("MethodId:" + GetDefaultEncryptCommand().ToString());
            slArgs.Add("FileName:" + FileName);
            slArgs.Add("FileName2:" + ResultFileName);

            if (_bThrowExceptions) { slArgs.Add("ThrowExceptions"); }

            Program.Main(slArgs.ToArray());
        }

        /// <summary>
        /// Расшифровать выбранный файл
        /// </summary>
        /// <param name="FileName">Полный с путем и расширением файл для расшифрования</param>
        /// <param name="ResultFileName">Полный с путем и расширением файл для сохранения расшифрованного файла</param>
        /// <param name="IgnoreContainerExtension">Игнорировать проверку расширения контейнера</param>
        public void Decrypt(string FileName, string ResultFileName, bool IgnoreContainerExtension)
        {
            List<string> slArgs = new List<string>(0);

            slArgs.Add("MethodId:" + GetDefaultDecryptCommand().ToString());
            slArgs.Add("FileName:" + FileName);
            slArgs.Add("FileName2:" + ResultFileName);
            if (IgnoreContainerExtension) { slArgs.Add("IgnoreExtension"); }

            if (_bThrowExceptions) { slArgs.Add("ThrowExceptions"); }

            Program.Main(slArgs.ToArray());
        }

        /// <summary>
        /// Подписать и зашифровать файл в соответсвии с выбранными профилями
        /// </summary>
        /// <param name="FileName">Полный с путем и расширением файл для обработки</param>
        /// <param name="ResultFileName">Полный с путем и расширением файл для сохранения результатов обработки</param>
        public void SignAndEncrypt(string FileName, string ResultFileName)
        {
            List<string> slArgs = new List<string>(0);

            slArgs.Add("MethodId:" + GetDefaultSignAndEncryptCommand().ToString());
            slArgs.Add("FileName:" + FileName);
            slArgs.Add("FileName2:" + ResultFileName);

            if (_bThrowExceptions) { slArgs.Add("ThrowExceptions"); }

            Program.Main(slArgs.ToArray());
        }

        /// <summary>
        /// Расшифровать и проверить подпись зашифрованного файла
        /// </summary>
        /// <param name="EncryptedSignFileName">Полный с путем и расширением файл для обработки</param>
        /// <param name="IgnoreContainerExtension">Игнорировать проверку на расширение контенера</param>
        public void DecryptAndVerify(string EncryptedSignFileName, bool IgnoreContainerExtension)
        {
            List<string> slArgs = new List<string>(0);

            slArgs.Add("MethodId:" + GetDefaultDecryptAndVerifyCommand().ToString());
            // This operation has a single file argument and no FileName2.
            slArgs.Add("FileName:" + EncryptedSignFileName);
            if (IgnoreContainerExtension) { slArgs.Add("IgnoreExtension"); }

            if (_bThrowExceptions) { slArgs.Add("ThrowExceptions"); }

            Program.Main(slArgs.ToArray());
        }
    }
}
