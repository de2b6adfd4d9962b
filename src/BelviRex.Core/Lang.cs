/*
 * Keeps a fixed table of interface strings, where each key maps to four translations ordered like
 * Codes, along with the language in use. Set checks the code, updates Current, persists it through
 * Settings and then raises Changed so listeners can redraw their texts. T reads the table and
 * falls back twice: first to the English entry, then to the key itself. Current starts as "en" and
 * only changes through Set or a direct assignment. A direct assignment neither saves the choice
 * nor raises Changed.
 */
using System;
using System.Collections.Generic;

namespace BelviRex
{
    // Interface texts in the four flag languages.
    public static class Lang
    {
        /// <summary>
        /// The position of a code here is the index into every array in Texts. A new language needs
        /// an entry at the same position in every array; an array that is too short makes T throw
        /// IndexOutOfRangeException.
        /// </summary>
        public static readonly string[] Codes = { "en", "fr", "es", "ru" };
        /// <summary>
        /// Writing this directly switches the texts T returns, but nothing is saved and no Changed
        /// handler runs.
        /// </summary>
        public static string Current = "en";
        /// <summary>
        /// Handlers run synchronously on the thread that called Set, after the setting has been
        /// saved.
        /// </summary>
        public static event Action Changed;

        // Switches language, saves the choice and tells the window.
        public static void Set(string code)
        {
            // Unknown codes such as "de", and null, are ignored with no save and no event. Setting
            // the language already in use still saves and raises Changed.
            if (Array.IndexOf(Codes, code) < 0) return;
            Current = code;
            // Settings is updated before Changed fires, so a handler that reads Settings.Language
            // sees the new code.
            Settings.Language = code;
            Settings.Save();
            Changed?.Invoke();
        }

        // Text in Current, else English, else the key.
        public static string T(string key)
        {
            string[] t;
            // A missing key returns itself, for example T("foo") gives "foo", so the gap shows on
            // screen instead of throwing.
            if (!Texts.TryGetValue(key, out t)) return key;
            // For Current "fr" the index is 1, so T("account") gives "Compte". For "en" the index
            // is 0, and an unknown Current gives -1; both fail the i > 0 test and use the English
            // entry.
            int i = Array.IndexOf(Codes, Current);
            // An empty translation also falls back to English, t[0].
            return i > 0 && !string.IsNullOrEmpty(t[i]) ? t[i] : t[0];
        }

        // key -> en, fr, es, ru
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            { "account", new[] { "Account", "Compte", "Cuenta", "Аккаунт" } },
            { "checking", new[] { "Checking for updates...", "Recherche de mises à jour...", "Buscando actualizaciones...", "Проверка обновлений..." } },
            { "closing_wow", new[] { "Closing World of Warcraft...", "Fermeture de World of Warcraft...", "Cerrando World of Warcraft...", "Закрытие World of Warcraft..." } },
            { "connecting", new[] { "Signing in...", "Connexion...", "Conectando...", "Подключение..." } },
            { "done_update", new[] { "Update complete.", "Mise à jour terminée.", "Actualización completada.", "Обновление завершено." } },
            { "downloading", new[] { "Downloading", "Téléchargement de", "Descargando", "Загрузка" } },
            { "error", new[] { "Error", "Erreur", "Error", "Ошибка" } },
            { "hwid", new[] { "Reading the machine id...", "Lecture de l'identifiant de la machine...", "Leyendo el identificador del equipo...", "Чтение идентификатора компьютера..." } },
            { "installing", new[] { "Installing", "Installation de", "Instalando", "Установка" } },
            { "launching", new[] { "Starting the game...", "Lancement du jeu...", "Iniciando el juego...", "Запуск игры..." } },
            { "login_fail", new[] { "Sign-in failed.", "Échec de la connexion.", "Error al iniciar sesión.", "Не удалось войти." } },
            { "need_creds", new[] { "Enter your account and password.", "Saisissez votre compte et votre mot de passe.", "Introduce tu cuenta y tu contraseña.", "Введите аккаунт и пароль." } },
            { "news", new[] { "News", "Actualités", "Noticias", "Новости" } },
            { "no_data", new[] { "Wow.exe found, but the Data folder is missing.", "Wow.exe trouvé, mais le dossier Data est absent.", "Wow.exe encontrado, pero falta la carpeta Data.", "Wow.exe найден, но папка Data отсутствует." } },
            { "no_news", new[] { "No news for now.", "Aucune actualité pour le moment.", "No hay noticias por ahora.", "Пока новостей нет." } },
            { "no_wow", new[] { "Wow.exe not found: put the launcher in your World of Warcraft folder.", "Wow.exe introuvable : placez le launcher dans votre dossier World of Warcraft.", "No se encuentra Wow.exe: coloca el launcher en tu carpeta de World of Warcraft.", "Wow.exe не найден: поместите лаунчер в папку World of Warcraft." } },
            { "password", new[] { "Password", "Mot de passe", "Contraseña", "Пароль" } },
            { "play", new[] { "PLAY", "JOUER", "JUGAR", "ИГРАТЬ" } },
            { "preparing", new[] { "Preparing the game...", "Préparation du jeu...", "Preparando el juego...", "Подготовка игры..." } },
            { "remember", new[] { "Remember account", "Se souvenir du compte", "Recordar cuenta", "Запомнить аккаунт" } },
            { "repair", new[] { "Repair client", "Réparer le client", "Reparar cliente", "Восстановить клиент" } },
            { "repair_ask", new[] { "Check every game file and download again those that differ?", "Vérifier chaque fichier du jeu et retélécharger ceux qui diffèrent ?", "¿Comprobar cada archivo del juego y volver a descargar los que difieran?", "Проверить все файлы игры и заново загрузить отличающиеся?" } },
            { "repair_done", new[] { "Repair complete.", "Réparation terminée.", "Reparación completada.", "Восстановление завершено." } },
            { "repair_title", new[] { "Repair client", "Réparer le client", "Reparar cliente", "Восстановление клиента" } },
            { "soon", new[] { "Coming soon", "Bientôt disponible", "Próximamente", "Скоро" } },
            { "tagline", new[] { "Honour awaits, champion.", "L'honneur vous attend, champion.", "El honor te espera, campeón.", "Честь ждёт тебя, герой." } },
            { "uptodate", new[] { "The game is up to date.", "Le jeu est à jour.", "El juego está actualizado.", "Игра обновлена." } },
            { "verify_all", new[] { "Checking every file...", "Vérification de tous les fichiers...", "Comprobando todos los archivos...", "Проверка всех файлов..." } },
            { "verifying", new[] { "Checking", "Vérification de", "Comprobando", "Проверка" } },
            { "website", new[] { "Website", "Site web", "Sitio web", "Сайт" } },
            { "working", new[] { "Please wait...", "Patientez...", "Espera...", "Подождите..." } },
        };
    }
}
