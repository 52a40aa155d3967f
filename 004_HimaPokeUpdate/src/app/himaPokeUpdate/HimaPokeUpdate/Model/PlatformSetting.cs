using System;

using System.Xml.Serialization;

namespace PF.Model
{
    /// <summary>
    /// Platformの設定情報をまとめたクラスです。
    /// </summary>
    [XmlRoot("platformSetting")]
    public class PlatformSetting
    {

        /// <summary>
        /// ①コンテンツDL開始プログラム　コンテンツ明細のスキャン間隔のプロパティ
        /// </summary>
        [XmlElement("contentScanInterval")]
        public int ContentScanInterval { get; set; }

        /// <summary>
        /// ①コンテンツDL開始プログラム　コンテンツ保存先パスのプロパティ
        /// </summary>
        [XmlElement("contentPath")]
        public String ContentPath { get; set; }

        /// <summary>
        /// ⑤❻❼電子ワークブックコンテンツキャッシュ更新プログラム コンテンツ保存先パスのプロパティ
        /// 
        /// preスリープ時間のプロパティ
        /// 毎に処理を行う前に指定したミリ秒の待機時間を設けるための設計とする。
        /// ローテーションされたログファイルを同時に読み込みに行かないための対処。
        /// 教職員共通
        /// </summary>
        [XmlElement("contentRotationSleepTime")]
        public String ContentRotationSleepTime { get; set; }

        /// <summary>
        /// ①コンテンツDL開始プログラム　タイマー時間のプロパティ
        /// ①でダウンロードしたファイルが何秒現在使われているかどうかチェックするタイマーの時間（単位：秒）
        /// </summary>
        [XmlElement("contentDownloadTimer")]
        public int ContentDownloadTimer { get; set; }

        /// <summary>
        /// 履歴LocalDB連携プログラム  スリープ時間のプロパティ
        /// 単位：秒
        /// </summary>
        [XmlElement("historyDbAccessSleepTime")]
        public int HistoryDbAccessSleepTime { get; set; }

        /// <summary>
        /// ②⑦Updaterの設定ファイル元フォルダ削除プログクラム　削除時間のプロパティ
        /// このロックファイル秒以上更新時間が古いものを削除対象とする。
        /// </summary>
        [XmlElement("deleteLockFileTime")]
        public int DeleteLockFileTime { get; set; }

        /// <summary>
        /// Updaterから教科書を自動アップデートするために最新通知ファイルを置く場所のプロパティ
        /// </summary>
        [XmlElement("notificationFilePath")]
        public String NotificationFilePath { get; set; }

        /// <summary>
        /// Updaterから共通システムやシラバスを自動アップデートするために最新通知ファイルを置く場所のプロパティ
        /// </summary>
        [XmlElement("yearlyUpdateNotificationFilePath")]
        public String YearlyUpdateNotificationFilePath { get; set; }

        /// <summary>
        /// Updaterのバージョン管理DBファイル置き場パスのプロパティ
        /// </summary>
        [XmlElement("versionDatabaseFilePath")]
        public String VersionDatabaseFilePath { get; set; }

        /// <summary>
        /// Updaterの実行ファイルパスのプロパティ - Updaterから起動する場合（教科書）
        /// </summary>
        [XmlElement("platformUpdaterFilePath")]
        public String PlatformUpdaterFilePath { get; set; }

        /// <summary>
        /// Updaterの実行ファイルパスのプロパティ - Updaterから起動する場合（共通システム、シラバス等）
        /// </summary>
        [XmlElement("platformYearlyUpdaterFilePath")]
        public String PlatformYearlyUpdaterFilePath { get; set; }

        /// <summary>
        /// ④履歴LocalDB連携プログラムを同期間隔のプロパティ
        /// </summary>
        [XmlElement("historySynchronizeInterval")]
        public String HistorySynchronizeInterval { get; set; }

        /// <summary>
        /// ④履歴LocalDB連携プログラムをローカルの学習履歴の削除を行う間隔のプロパティ
        /// </summary>
        [XmlElement("historyLocalFileDeleteInterval")]
        public String HistoryLocalFileDeleteInterval { get; set; }

        /// <summary>
        /// 全てのプログラムが開始前にキャンセルファイルをチェックする間隔のプロパティ
        /// </summary>
        [XmlElement("startCancelCheckInterval")]
        public String StartCancelCheckInterval { get; set; }

        /// <summary>
        /// AppDataの保存パスのプロパティ
        /// </summary>
        [XmlElement("appDataSavePath")]
        public String AppDataSavePath { get; set; }

    }
}
