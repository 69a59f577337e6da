VAR ending = ""
EXTERNAL Name(characterName)

Таң. Мектеп ауласы. # background: yard
Сәлем! Бүгін ерте келдің. # speaker: Айгерим # emotion: happy
Ұйқым келмеді. # speaker: Арман # emotion: calm
~ Name("Дауыс")
Бәрі сыныпқа, қоңырау!
Отырыңдар. Бүгін тарихтан бақылау жұмысы, бәрің дайындалдыңдар деп үміттенемін. # speaker: Марат # emotion: strict # background: classroom
Арман, дайынсың ба? # speaker: Марат # emotion: calm
* [Иә, дайынмын!]
    ~ ending = "kz_good"
    Бәрін оқып шықтым! # speaker: Арман # emotion: happy
* [Жоқ...]
    Үлгермедім. # speaker: Арман # emotion: sad # ending: kz_bad
* [Білмеймін.]
    Көрейік. # speaker: Марат # emotion: calm
- -> END
