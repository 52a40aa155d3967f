// log4net の設定を App.config(実行ファイル名.config)から読み込む
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
