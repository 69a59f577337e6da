Начало. # background: yard
Кто здесь? # speaker: Незнакомец # emotion: calm
Это я. # speaker: Арман # emotion: angry
Где мы? # background: moon
Куда?
* [Один]
* [Два]
* [Три]
* [Четыре]
* [Пять]
- Конец. # ending: good
-> END
