VAR ending = ""
EXTERNAL Name(characterName)

Утро. Школьный двор. # background: yard
Привет! Ты сегодня рано. # speaker: Айгерим # emotion: happy
Не спалось. # speaker: Арман # emotion: calm
~ Name("Голос")
Все в класс, звонок!
Садитесь. Сегодня контрольная по истории, надеюсь, все готовились. # speaker: Марат # emotion: strict # background: classroom
Арман, ты готов? # speaker: Марат # emotion: calm
* [Да, готов!]
    ~ ending = "good"
    Я всё выучил! # speaker: Арман # emotion: happy
* [Нет...]
    Я не успел. # speaker: Арман # emotion: sad # ending: bad
* [Наверное.]
    Посмотрим. # speaker: Марат # emotion: calm
- -> END
