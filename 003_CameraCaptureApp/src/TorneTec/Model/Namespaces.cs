// タグ選択パネルが using する名前空間(型は無い)
namespace TorneTec.DataBase { }
namespace TorneTec.Model.DataBase { }
namespace TorneTec.Model.Extension { }
